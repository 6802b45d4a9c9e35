/*
 * Runs the stub server as a child dotnet process and exposes its address as Server in "host,port"
 * form. The constructor blocks until the child reports it is listening, and Dispose kills the
 * process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace CodeBuilder.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) on a free loopback port with the sample
    /// database, as user sa with password sa.
    /// </summary>
    public class StandIn : IDisposable
    {
        public readonly string Server;
        private readonly Process process;

        public StandIn()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder, one parent at a time, until a folder
            // containing stubs is found.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            string stub = Path.Combine(root, "stubs", "SqlServer");
            // Takes the most recently written build, whichever configuration folder it is in.
            string dll = Directory.GetFiles(Path.Combine(stub, "bin"), "SqlServer.dll", SearchOption.AllDirectories)
                .OrderBy(File.GetLastWriteTimeUtc).Last();
            // Port 0 makes the OS choose a free port, which is then released and handed to the
            // child.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            process = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" \"" + Path.Combine(stub, "databases") + "\" sa sa " + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // It prints one line once it listens.
            process.StandardOutput.ReadLine();
            // A comma separates host and port, as SQL Server connection strings expect.
            Server = "127.0.0.1," + port;
        }

        public void Dispose()
        {
            process.Kill();
        }
    }
}
