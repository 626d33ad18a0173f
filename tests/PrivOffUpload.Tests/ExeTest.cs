using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PrivOffUpload.Tests
{
    /// <summary>
    /// Runs the built program as its users do: a copy of PrivOffUpload.exe in a fresh folder of
    /// its own (Dir), started by mono with that folder as the working directory; the servers it
    /// talks to are started on free ports and stopped with the test.
    /// </summary>
    public abstract class ExeTest : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "pou-" + Guid.NewGuid().ToString("N"));
        private Process _server;

        protected ExeTest()
        {
            Directory.CreateDirectory(Dir);
            var built = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var file in new[] { "PrivOffUpload.exe", "Newtonsoft.Json.dll" })
                File.Copy(Path.Combine(built, file), Path.Combine(Dir, file));
        }

        /// <summary>Runs the program; Mono reports -1 as 255 and -2 as 254.</summary>
        protected (int Code, string Output) Exe(params string[] pArgs)
        {
            var info = new ProcessStartInfo("mono", "PrivOffUpload.exe \"" + string.Join("\" \"", pArgs) + "\"")
            {
                WorkingDirectory = Dir, UseShellExecute = false,
                RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8
            };
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        protected string Text(string pName) => File.ReadAllText(Path.Combine(Dir, pName)).Trim();

        protected string Write(string pName, string pText)
        {
            var path = Path.Combine(Dir, pName);
            File.WriteAllText(path, pText);
            return path;
        }

        /// <summary>Starts stubs/servers.py (or, with pModule, a Python module) on a free port.</summary>
        protected int StartServer(string pArgs, string pModule = null)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            var script = pModule == null ? $"\"{Path.Combine(root, "stubs", "servers.py")}\" {port}" : $"-m {pModule} -p {port}";
            _server = Process.Start(new ProcessStartInfo("/usr/bin/python3", script + " " + pArgs) { UseShellExecute = false });
            for (var i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return port;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            if (_server != null && !_server.HasExited) _server.Kill();
            Directory.Delete(Dir, true);
        }
    }
}
