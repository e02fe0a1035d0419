// Stand-in for the mail server (SMTP) the web application sends its notifications to: none can be had here, and
// Mono's SmtpClient ignores <smtp deliveryMethod="SpecifiedPickupDirectory"> (it reads only <network host port>).
// This listens on 127.0.0.1, speaks the few SMTP commands SmtpClient uses and writes each message it receives,
// as sent, into a pickup folder (one .eml file per message), as System.Net.Mail's pickup directory delivery does.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WFM.Stubs.Smtp
{
    public sealed class PickupSmtpServer : IDisposable
    {
        private readonly TcpListener _listener;
        private volatile bool _stopped;
        private readonly string _pickupDirectory;

        public PickupSmtpServer(int port, string pickupDirectory)
        {
            _pickupDirectory = pickupDirectory;
            Directory.CreateDirectory(pickupDirectory);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "PickupSmtpServer" }.Start();
        }

        /// <summary>Starts the server the configuration asks for: appSetting SmtpPickupDirectory (relative to the application
        /// folder) and the port of &lt;system.net&gt;&lt;mailSettings&gt;&lt;smtp&gt;&lt;network port&gt;; null when no pickup folder is set.</summary>
        public static PickupSmtpServer StartConfigured(string appFolder)
        {
            string folder = System.Configuration.ConfigurationManager.AppSettings["SmtpPickupDirectory"];
            if (string.IsNullOrEmpty(folder))
                return null;
            var smtp = (System.Net.Configuration.SmtpSection)System.Configuration.ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            return new PickupSmtpServer(smtp != null ? smtp.Network.Port : 25, Path.Combine(appFolder ?? AppDomain.CurrentDomain.BaseDirectory, folder));
        }

        public int Port { get; private set; }

        private void AcceptLoop()
        {
            while (!_stopped)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { if (_stopped) return; continue; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                writer.WriteLine("220 localhost WFM pickup SMTP ready");
                string line;
                try
                {
                    while ((line = reader.ReadLine()) != null)
                    {
                        string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                        switch (verb)
                        {
                            case "EHLO":
                            case "HELO": writer.WriteLine("250 localhost"); break;
                            case "MAIL":
                            case "RCPT":
                            case "RSET":
                            case "NOOP": writer.WriteLine("250 OK"); break;
                            case "DATA":
                                writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                                var message = new StringBuilder();
                                while ((line = reader.ReadLine()) != null && line != ".")
                                    message.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                                string file = Path.Combine(_pickupDirectory, Guid.NewGuid().ToString("N") + ".eml");
                                File.WriteAllText(file + ".tmp", message.ToString(), Encoding.ASCII);
                                File.Move(file + ".tmp", file);
                                writer.WriteLine("250 OK queued");
                                break;
                            case "QUIT": writer.WriteLine("221 Bye"); return;
                            default: writer.WriteLine("502 Command not implemented"); break;
                        }
                    }
                }
                catch (IOException) { }
            }
        }

        public void Dispose()
        {
            _stopped = true;
            _listener.Stop();
        }
    }
}
