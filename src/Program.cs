/*
 * Connects to a device through the zkemkeeper COM component, reads its general log and prints
 * connection, count and timing results to the console, returning an exit code. The calls run in a
 * fixed order: the optional password, Connect_Net, a status query, ReadGeneralLogData, then
 * repeated SSR_GetGeneralLogData calls to count records. GetLastError is read after each read
 * phase.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using zkemkeeper;

namespace FreshProcessTest;

public static class Program
{
    public static int Main(string[] args)
    {
        var ip = args.Length > 0 ? args[0] : "172.20.30.220";
        // A missing or non-numeric port falls back to 4370, so "abc" gives 4370.
        var port = args.Length > 1 && int.TryParse(args[1], out var p) ? p : 4370;
        var commKey = args.Length > 2 && int.TryParse(args[2], out var ck) ? ck : 0;
        const int machineNumber = 1;

        Console.WriteLine($"FRESH_PROCESS: ip={ip} port={port} commKey={commKey}");
        Console.WriteLine($"THREAD: id={Environment.CurrentManagedThreadId} apartment={Thread.CurrentThread.GetApartmentState()}");
        Console.WriteLine($"PROCESS: pid={Process.GetCurrentProcess().Id}");

        CZKEMClass? z = null;
        try
        {
            z = new CZKEMClass();
            // A key of 0 or less skips SetCommPassword.
            if (commKey > 0) z.SetCommPassword(commKey);

            var sw = Stopwatch.StartNew();
            var connected = z.Connect_Net(ip, port);
            sw.Stop();
            Console.WriteLine($"CONNECT={(connected ? "TRUE" : "FALSE")}  duration_ms={sw.ElapsedMilliseconds}");
            if (!connected)
            {
                Console.WriteLine("FAIL");
                return 1;
            }

            int logCount = 0;
            // The reply is written into logCount through ref, and the call's return value is not
            // checked.
            z.GetDeviceStatus(machineNumber, 6, ref logCount);
            Console.WriteLine($"LOGCOUNT={logCount}");

            sw.Restart();
            var readGeneral = z.ReadGeneralLogData(machineNumber);
            sw.Stop();
            // The -999 value is printed unchanged if GetLastError does not write to it.
            var afterReadError = -999;
            z.GetLastError(ref afterReadError);
            Console.WriteLine($"READGENERAL={(readGeneral ? "TRUE" : "FALSE")}  duration_ms={sw.ElapsedMilliseconds}  GetLastError={afterReadError}");

            sw.Restart();
            var ssrCount = 0;
            if (readGeneral)
            {
                var workCode = 0;
                // Each call yields the next record buffered by ReadGeneralLogData until it returns
                // false, and the outputs are discarded, so only the count is kept.
                while (z.SSR_GetGeneralLogData(machineNumber, out _, out _, out _, out _, out _, out _, out _, out _, out _, ref workCode))
                {
                    ssrCount++;
                }
            }
            sw.Stop();
            var afterSsrError = -999;
            z.GetLastError(ref afterSsrError);
            Console.WriteLine($"SSR_COUNT={ssrCount}  duration_ms={sw.ElapsedMilliseconds}  GetLastError={afterSsrError}");

            // A connection with zero records still exits 1, and exceptions exit 2.
            var pass = connected && readGeneral && ssrCount > 0;
            Console.WriteLine(pass ? "PASS" : "FAIL");
            return pass ? 0 : 1;
        }
        catch (Exception ex)
        {
            Console.WriteLine("EXCEPTION=" + ex.Message);
            Console.WriteLine("FAIL");
            return 2;
        }
        finally
        {
            if (z is not null)
            {
                // This runs on every exit, including the early return, and errors here are
                // swallowed so they cannot replace the exit code.
                try { z.Disconnect(); Marshal.ReleaseComObject(z); } catch {}
            }
        }
    }
}
