// Stands in for the app's server (https://portal.example/umbraco/api/), which can't be had here.
// Usage: Server [--port N] [--data FILE]   (port 0, the default, picks a free one)
using System.Runtime.InteropServices;

namespace VellaZo.PhoneBook.Server;

public static class Program
{
    public static int Main(string[] args)
    {
        int port = 0;
        string data = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port)) i++;
            else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else { Console.Error.WriteLine("Usage: Server [--port N] [--data FILE]"); return 2; }
        }

        var host = ServerHost.Start(port, data);
        Console.WriteLine($"Listening on {host.ApiRoot}");

        using var stop = new ManualResetEventSlim();
        using var onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); });
        using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
        stop.Wait();
        host.Stop();
        return 0;
    }
}
