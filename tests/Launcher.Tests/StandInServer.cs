using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Runs the stand-in server (stubs/server/server.py) for a test, on a free port of this machine.
/// </summary>
internal static class StandInServer
{
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Starts the server with the given options and returns once it answers.
    /// </summary>
    public static Process Start(int port, string options = "")
    {
        string root = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "stubs", "server", "server.py")))
        {
            root = Path.GetDirectoryName(root);
        }
        Process server = Process.Start(new ProcessStartInfo("python3", $"stubs/server/server.py --port {port} {options}") { WorkingDirectory = root, UseShellExecute = false });
        for (int i = 0; i < 100; i++)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port)) break;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        return server;
    }
}
