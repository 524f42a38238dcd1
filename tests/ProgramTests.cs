/*
 * Starts a device thread that serves a temp file of records with key 7, points Program.Main at it
 * with a chosen key, and captures console output. It then checks the exit code and output markers
 * for three cases: a right key, a wrong key and an empty file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using zkemkeeper;

namespace FreshProcessTest.Tests;

public class ProgramTests
{
    /// <summary>
    /// Each record splits on commas, hyphens, spaces and colons into an enroll number and nine
    /// integers: 1001, then verify 1, in/out 0, 2026-12-01 08:59:30, work code 0.
    /// </summary>
    private const string TwoRecords = "1001,1,0,2026-12-01 08:59:30,0\n1002,15,1,2026-12-01 17:02:11,0\n";

    private static (int Exit, string Output) Run(string records, string key)
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, records);
        // Port 0 has the system pick a free port, which is read back below.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        new Thread(() => Device.Serve(listener, file, 7)) { IsBackground = true }.Start();
        var output = new StringWriter();
        Console.SetOut(output);
        var port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
        var args = new[] { "127.0.0.1", port, key };
        // The device serves one client at a time, so a second run needs the first to disconnect.
        Program.Main(args);
        // Both runs write to the same captured output, so the Contains checks can match either
        // run.
        return (Program.Main(args), output.ToString());
    }

    [Fact]
    public void ReadsEveryRecordWithTheRightKey()
    {
        var (exit, output) = Run(TwoRecords, "7");
        Assert.Equal(0, exit);
        Assert.Contains("LOGCOUNT=2", output);
        Assert.Contains("SSR_COUNT=2", output);
    }

    [Fact]
    public void WrongKeyFailsToConnect()
    {
        var (exit, output) = Run(TwoRecords, "8");
        // Key 8 does not match the device's 7, so the device closes unanswered and Connect_Net
        // reads null.
        Assert.Equal(1, exit);
        Assert.Contains("CONNECT=FALSE", output);
    }

    [Fact]
    public void EmptyFileFailsTheRead()
    {
        // An empty file makes the device send only the blank terminator, so no records are queued.
        var (exit, output) = Run("", "7");
        Assert.Equal(1, exit);
        Assert.Contains("READGENERAL=FALSE", output);
    }
}
