using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Garrora.Messaging;
using Xunit;

namespace Garrora.Tests
{
    [Collection("Database")]
    public class MailTests
    {
        public MailTests(NewDatabase db)
        {
        }

        // One SMTP conversation on the listener: every command is accepted; returns what DATA carried.
        private static string Receive(TcpListener listener)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            using (StreamReader reader = new StreamReader(stream, Encoding.ASCII))
            using (StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                StringBuilder data = new StringBuilder();
                writer.WriteLine("220 test ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.ToUpperInvariant() == "DATA")
                    {
                        writer.WriteLine("354 go ahead");
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.AppendLine(line);
                        writer.WriteLine("250 queued");
                    }
                    else if (line.ToUpperInvariant() == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                        writer.WriteLine("250 ok");
                }
                return data.ToString();
            }
        }

        [Fact]
        public void MailGoesToTheServerOfTheCertificateProgramsSettingsWithItsBody()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // As 008's e-mail settings page saves them.
                Settings.Certification.Common.SMTP.UseCustomSMTPSettings = true;
                Settings.Certification.Common.SMTP.MailServer = "127.0.0.1";
                Settings.Certification.Common.SMTP.ServerPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                Settings.Certification.Common.SMTP.UseSSL = false;
                Settings.Certification.Common.SMTP.Username = "";
                Settings.Certification.Common.SMTP.FromAddress = "certificates@example.com";
                Settings.Certification.Common.SMTP.DefaultEmailBody = "Please find your certificate attached.";
                Task<string> received = Task.Run(() => Receive(listener));

                // As 008's send e-mail window sends it (EmailModel.SendEmail).
                SMTP smtp = new SMTP { FromAddress = Settings.Certification.Common.SMTP.FromAddress, Subject = "EICR", Message = Settings.Certification.Common.SMTP.DefaultEmailBody };
                smtp.Recipients.Add("client@example.com");
                Assert.True(smtp.Send(false), smtp.ResultMessage);

                Assert.True(received.Wait(10000));
                Assert.Contains("Please find your certificate attached.", received.Result);
                Assert.Contains("certificates@example.com", received.Result);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
