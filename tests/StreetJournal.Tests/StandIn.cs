/*
 * Starts the server script as a child process, exposes its URL and reads the entries it prints,
 * one line per NextEntry call. xUnit creates one instance for the test class and disposes it
 * afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace StreetJournal.Tests
{
    // Runs stubs/livejournal.py on a free loopback port and points the program at it.
    public class StandIn : IDisposable
    {
        public readonly string Url;
        private readonly Process server;

        public StandIn()
        {
            // Port 0 lets the system pick a free port. The listener is stopped so the script can
            // bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/livejournal.py");
            ProcessStartInfo start = new ProcessStartInfo("python3", "\"" + script + "\" " + port);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.StandardOutputEncoding = Encoding.UTF8;
            server = Process.Start(start);
            // Blocks until the script writes its first line to standard error, and only then is
            // Url set.
            server.StandardError.ReadLine();
            Url = "http://127.0.0.1:" + port + "/interface/xmlrpc";
            Environment.SetEnvironmentVariable("STREETJOURNAL_URL", Url);
        }

        public string NextEntry()
        {
            // Blocks until the next line arrives.
            return server.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            server.Kill();
        }
    }
}
