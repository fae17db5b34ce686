/*
 * Starts a real FTP server as a child process for the FTP tests and kills it on Dispose. Each
 * instance picks a free loopback port and a fresh temporary root, starts python3 with pyftpdlib on
 * them, and waits until the port accepts TCP connections. The tests also use FreePort and TempDir
 * on their own: FreePort gives a port with nothing listening, and TempDir gives folders for files
 * to upload. SavedFile hands such a file to the action together with its subfolder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mivolix.Action;

namespace Ftp.Tests
{
    /// <summary>
    /// Debian's pyftpdlib on a free port of 127.0.0.1, user "scan" with password "secret", writable root.
    /// </summary>
    public class FtpServer : IDisposable
    {
        public readonly string Root = TempDir();
        public readonly int Port = FreePort();
        private readonly Process process;

        public FtpServer()
        {
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3", string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d \"{1}\" -u scan -P secret", Port, Root)) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Output and error are redirected and read asynchronously, so the child's pipes are
            // drained and writing to them does not hold it up.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // This polls up to 100 times, 100 ms apart (about 10 s), and returns as soon as a
            // connection succeeds; a refused connection throws SocketException and the loop waits
            // before trying again.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public Uri Uri
        {
            get { return new Uri("ftp://127.0.0.1:" + Port + "/"); }
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once so the
            // number is free for whoever uses it next.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public void Dispose()
        {
            process.Kill();
        }
    }

    /// <summary>
    /// A saved file as the runner hands it over, with its subfolder under "RelativeDir".
    /// </summary>
    internal class SavedFile : IFileInfo
    {
        private readonly string relativeDir;

        public SavedFile(string fileName, string relativeDir)
        {
            FileName = fileName;
            this.relativeDir = relativeDir;
        }

        public string FileName { get; private set; }

        public object GetProperty(string name)
        {
            // Only "RelativeDir" has a value, which may be null for the root; every other property
            // is null.
            return name == "RelativeDir" ? relativeDir : null;
        }
    }
}
