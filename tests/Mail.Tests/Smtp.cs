/*
 * The SMTP server the tests mail to: Debian's aiosmtpd on a free 127.0.0.1 port, writing each
 * message it receives into a maildir; the service's email settings point at it for the tests'
 * time and are restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using DcpServer;

namespace Mail.Tests
{
    public sealed class Smtp : IDisposable
    {
        public static readonly string BaseAddress = Environment.GetEnvironmentVariable("DCPS_URL") ?? "http://127.0.0.1:8731/DcpServer/";

        public readonly int Port;
        public readonly IDocumentCaptureService Service = Open<IDocumentCaptureService>("DocumentCaptureService");
        private readonly string dir = Path.Combine(Path.GetTempPath(), "mailtests-" + Guid.NewGuid().ToString("N"));
        private readonly Process server;
        private readonly EmailSetting saved;

        public Smtp()
        {
            // Binding to port 0 lets the system pick a free port, which is read off the endpoint
            // and released for aiosmtpd to take.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // aiosmtpd runs as a module: -n keeps it from changing user, -l sets the listening
            // address, and -c Mailbox makes it write each message into the maildir at dir.
            server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m aiosmtpd -n -l 127.0.0.1:" + Port + " -c aiosmtpd.handlers.Mailbox " + dir) { UseShellExecute = false });
            // Tries to connect up to 100 times, 100 ms apart, so it waits about 10 seconds for the
            // server; if it never accepts, the constructor goes on anyway.
            for (int i = 0; i < 100 && !Accepts(); i++)
            {
                Thread.Sleep(100);
            }
            // The service's settings are saved before they are overwritten so Dispose can put them
            // back.
            saved = Service.GetEmailSettings();
            Service.SetEmailSettings(new EmailSetting("127.0.0.1", "", "", false, Port, "dcps@localhost"));
        }

        public static T Open<T>(string name)
        {
            return new ChannelFactory<T>(new BasicHttpBinding(), new EndpointAddress(BaseAddress + name)).CreateChannel();
        }

        private bool Accepts()
        {
            try
            {
                using (new TcpClient("127.0.0.1", Port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// The raw messages delivered to the address, once at least count of them arrived (or after
        /// the timeout).
        /// </summary>
        public List<string> To(string address, int count = 1, int seconds = 30)
        {
            List<string> found = new List<string>();
            // seconds * 5 + 1 reads, 200 ms apart: 30 seconds gives 151 reads. Mailbox makes the
            // new folder only with its first message, so until then found stays empty.
            for (int i = 0; i <= seconds * 5; i++)
            {
                found = Directory.Exists(Path.Combine(dir, "new"))
                    ? Directory.GetFiles(Path.Combine(dir, "new")).Select(File.ReadAllText)
                        .Where(m => m.Split('\n').Any(l => l.StartsWith("X-RcptTo:") && l.Contains(address))).ToList()
                    : found;
                if (found.Count >= count)
                {
                    break;
                }
                Thread.Sleep(200);
            }
            // After the timeout the messages found so far are returned, possibly fewer than count,
            // and the caller's asserts decide.
            return found;
        }

        public void Dispose()
        {
            // Settings are restored while the service is still reachable, then the server is
            // stopped and waited for before its maildir is deleted.
            Service.SetEmailSettings(saved);
            server.Kill();
            server.WaitForExit();
            Directory.Delete(dir, true);
        }
    }
}
