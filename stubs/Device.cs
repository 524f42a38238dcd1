// Stand-in for the attendance device: serves the records in FILE over the line protocol CZKEMClass speaks.
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace zkemkeeper;

public static class Device
{
    public static void Main(string[] args)
    {
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Serve(listener, args[1], args.Length > 2 ? int.Parse(args[2]) : 0);
    }

    public static void Serve(TcpListener listener, string file, int commKey)
    {
        while (true)
        {
            using var client = listener.AcceptTcpClient();
            var stream = client.GetStream();
            var (reader, writer) = (new StreamReader(stream), new StreamWriter(stream) { AutoFlush = true });
            try
            {
                // A wrong key closes the connection unanswered.
                if (reader.ReadLine() != $"KEY {commKey}") continue;
                writer.WriteLine("OK");
                for (var request = reader.ReadLine(); request is not null; request = reader.ReadLine())
                {
                    var records = File.ReadAllLines(file);
                    if (request == "STATUS 6") writer.WriteLine(records.Length);
                    else
                    {
                        foreach (var record in records) writer.WriteLine(record);
                        writer.WriteLine();
                    }
                }
            }
            // A dropped client leaves the device serving.
            catch (IOException) { }
        }
    }
}
