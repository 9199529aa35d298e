/*
 * Exercises MailSender.SendMail against real SMTP peers over loopback. The first test starts a
 * Python aiosmtpd debugging server whose output goes to a temporary file, then reads that file for
 * the recipients and subject. The second test serves one connection from an inline TcpListener
 * that rejects one address, then calls a port where nothing listens. SendMail returns
 * "Successfully" on success and error text otherwise; the arguments used are recipient, subject,
 * copy recipient, body, an empty value, sender, password, host and port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace TelvaRio.Tests
{
    public class MailSenderTests
    {
        [Fact]
        public void SendMail_DeliversToRecipientAndCopy()
        {
            int port = FreePort();
            string output = Path.GetTempFileName();
            // The shell redirects both output streams into the temp file. exec lets Python take
            // over the shell's process, so smtp.Kill stops the server itself; -u unbuffers output
            // so log lines appear while the test polls, and -d prints the recip lines checked
            // below.
            ProcessStartInfo start = new ProcessStartInfo("/bin/sh", "-c \"exec /usr/bin/python3 -u -m aiosmtpd -n -d -l 127.0.0.1:" + port + " > " + output + " 2>&1\"") { UseShellExecute = false };
            using (Process smtp = Process.Start(start))
            {
                try
                {
                    // Sending before the server accepts connections would fail, so the test waits
                    // for the port first.
                    WaitForPort(port);
                    string result = MailSender.SendMail("guest@hotel.test", "Advance alert", "desk@hotel.test", "Your booking 42", "", "branch@hotel.test", "secret", "127.0.0.1", port);
                    Assert.Equal("Successfully", result);
                    Assert.True(Wait.Until(() => Wait.Text(output).Contains("Your booking 42"), 10));
                    string received = Wait.Text(output);
                    Assert.Contains("recip: guest@hotel.test", received);
                    // The copy recipient is delivered as a recipient of its own.
                    Assert.Contains("recip: desk@hotel.test", received);
                    Assert.Contains("Subject: Advance alert", received);

                    // No copy recipient is configured: the mail still goes out.
                    Assert.Equal("Successfully", MailSender.SendMail("guest@hotel.test", "Advance alert", "", "Your booking 43", "", "branch@hotel.test", "secret", "127.0.0.1", port));
                    Assert.True(Wait.Until(() => Wait.Text(output).Contains("Your booking 43"), 10));
                }
                finally
                {
                    // Kill runs in finally so the server does not outlive a failed assertion.
                    smtp.Kill();
                }
            }
        }

        [Fact]
        public void SendMail_ReturnsErrorTextWhenRecipientRefusedOrNoServer()
        {
            // A one-connection SMTP peer that refuses every recipient.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the system choose a free port, which is then read back.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The peer greets with 220, answers 550 to a RCPT naming nobody@, answers 221 to QUIT
            // and closes, and answers 250 to everything else.
            Thread peer = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream()))
                using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                {
                    writer.WriteLine("220 refusing.test ESMTP");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.StartsWith("RCPT", StringComparison.OrdinalIgnoreCase) && line.Contains("nobody@"))
                            writer.WriteLine("550 5.1.1 No such user here");
                        else if (line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase))
                        {
                            writer.WriteLine("221 Bye");
                            break;
                        }
                        else
                            writer.WriteLine("250 OK");
                    }
                }
            });
            peer.Start();
            string refused = MailSender.SendMail("nobody@hotel.test", "s", "desk@hotel.test", "b", "", "branch@hotel.test", "secret", "127.0.0.1", port);
            // The join is bounded at 10 seconds, so a client that never sends QUIT cannot hang the
            // test.
            peer.Join(10000);
            listener.Stop();
            // Mono's SmtpClient reports refused recipients without the server's reply text.
            Assert.NotEqual("Successfully", refused);
            Assert.Contains("recipients", refused);

            // FreePort's port is released before this call, so nothing listens there and the
            // connection attempt fails.
            string noServer = MailSender.SendMail("guest@hotel.test", "s", "desk@hotel.test", "b", "", "branch@hotel.test", "secret", "127.0.0.1", FreePort());
            Assert.NotEqual("Successfully", noServer);
            Assert.False(string.IsNullOrEmpty(noServer));
        }

        /// <summary>
        /// Binds port 0 just long enough to learn the port the system assigns, then releases it.
        /// </summary>
        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Tries up to 100 times at 100 ms intervals, about 10 seconds in all, before throwing
        /// TimeoutException.
        /// </summary>
        static void WaitForPort(int port)
        {
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("nothing listens on " + port);
        }
    }
}
