// Stand-in for the device SDK's COM class: the members Program.cs calls, over the line protocol Device serves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace zkemkeeper;

public class CZKEMClass
{
    private readonly Queue<string> records = new();
    private int commKey;
    private int lastError;
    private StreamReader? reader;
    private StreamWriter? writer;

    public void SetCommPassword(int commKey) => this.commKey = commKey;

    public bool Connect_Net(string ip, int port)
    {
        try
        {
            var stream = new TcpClient(ip, port) { ReceiveTimeout = 5000 }.GetStream();
            (reader, writer) = (new StreamReader(stream), new StreamWriter(stream) { AutoFlush = true });
        }
        catch (SocketException)
        {
            lastError = -1;
            return false;
        }
        return Ask($"KEY {commKey}") == "OK";
    }

    public bool GetDeviceStatus(int machineNumber, int status, ref int value) =>
        int.TryParse(Ask($"STATUS {status}"), out value);

    public bool ReadGeneralLogData(int machineNumber)
    {
        records.Clear();
        // An empty line ends the records; null, a dropped connection.
        for (var line = Ask("LOGS"); !string.IsNullOrEmpty(line); line = Ask(null))
            records.Enqueue(line);
        return records.Count > 0;
    }

    public bool SSR_GetGeneralLogData(int machineNumber, out string enrollNumber, out int verifyMode, out int inOutMode,
        out int year, out int month, out int day, out int hour, out int minute, out int second, ref int workCode)
    {
        enrollNumber = "";
        verifyMode = inOutMode = year = month = day = hour = minute = second = 0;
        if (!records.TryDequeue(out var record)) return false;
        var fields = record.Split(',', '-', ' ', ':');
        var n = Array.ConvertAll(fields[1..], int.Parse);
        enrollNumber = fields[0];
        (verifyMode, inOutMode, year, month, day, hour, minute, second, workCode) = (n[0], n[1], n[2], n[3], n[4], n[5], n[6], n[7], n[8]);
        return true;
    }

    public void Disconnect() => reader?.Dispose();

    public void GetLastError(ref int errorCode) => errorCode = lastError;

    // Sends the request, if any, and reads one answer line.
    private string? Ask(string? request)
    {
        try
        {
            if (request is not null) writer!.WriteLine(request);
            var answer = reader!.ReadLine();
            lastError = answer is null ? -1 : 0;
            return answer;
        }
        catch (IOException)
        {
            lastError = -1;
            return null;
        }
    }
}
