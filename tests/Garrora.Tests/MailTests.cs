/*
 * Tests in the "Database" collection check two things. First, that an e-mail sent through
 * EmailModel reaches the SMTP server named in the certification SMTP settings, with its sender,
 * subject and body. Second, that a formatted-text image with a fractional size survives a round
 * trip under a comma-decimal culture. The mail test starts a loopback listener and writes its port
 * into the shared settings. It runs Receive on a background task, then sends the mail and compares
 * the OnEmailSent result with the DATA text that Receive collected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Garrora.Data;
using WelviMex.Controls_and_Objects.Models;
using Xunit;

namespace Garrora.Tests
{
    [Collection("Database")]
    public class MailTests
    {
        /// <summary>
        /// Taking the NewDatabase fixture makes xUnit create it before these tests run; no
        /// reference is kept.
        /// </summary>
        public MailTests(NewDatabase db)
        {
        }

        // One SMTP conversation on the listener: every command is accepted; returns what DATA carried.
        private static string Receive(TcpListener listener)
        {
            // AcceptTcpClient blocks until one client connects, so each call serves exactly one
            // conversation; the using blocks close the reader, writer and socket when it returns.
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            using (StreamReader reader = new StreamReader(stream, Encoding.ASCII))
            using (StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                StringBuilder data = new StringBuilder();
                // The client waits for this 220 greeting before sending its first command.
                writer.WriteLine("220 test ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only whole-line DATA and QUIT are recognised, in any letter case; EHLO, MAIL
                    // FROM, RCPT TO and the rest all fall to the generic 250.
                    if (line.ToUpperInvariant() == "DATA")
                    {
                        writer.WriteLine("354 go ahead");
                        // Body lines are collected until the lone "." terminator or the end of the
                        // stream, exactly as sent, with no dot-unstuffing.
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.AppendLine(line);
                        writer.WriteLine("250 queued");
                    }
                    else if (line.ToUpperInvariant() == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        // A client that disconnects without QUIT also ends the loop, when ReadLine
                        // returns null.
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
            // Port 0 lets the system pick a free port; LocalEndpoint gives the real port only
            // after Start.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // As WelviMex's e-mail settings page saves them.
                Settings.Certification.Common.SMTP.UseCustomSMTPSettings = true;
                Settings.Certification.Common.SMTP.MailServer = "127.0.0.1";
                Settings.Certification.Common.SMTP.ServerPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                Settings.Certification.Common.SMTP.UseSSL = false;
                Settings.Certification.Common.SMTP.Username = "";
                Settings.Certification.Common.SMTP.FromAddress = "certificates@example.com";
                Settings.Certification.Common.SMTP.DefaultSubject = "Your certificate";
                Settings.Certification.Common.SMTP.DefaultEmailBody = "Please find your certificate attached.";
                // Because Start already queues incoming connections, the client can connect even
                // if this task has not yet reached AcceptTcpClient.
                Task<string> received = Task.Run(() => Receive(listener));

                // As WelviMex's send e-mail window sends it: a recipient entered, then Send.
                EmailModel model = new EmailModel(new List<string>(), new List<TBase>());
                model.Recipients.Add("client@example.com");
                Tuple<bool, string> sent = null;
                // The assertion below reads sent right after SendEmail, so it expects the event to
                // have been raised by then.
                model.OnEmailSent += result => sent = result;
                model.SendEmail();

                Assert.Equal(Tuple.Create(true, "client@example.com"), sent);
                // The ten-second timeout fails the test instead of hanging when the conversation
                // never ends; Result is read only after this.
                Assert.True(received.Wait(10000));
                Assert.Contains("Please find your certificate attached.", received.Result);
                Assert.Contains("certificates@example.com", received.Result);
                Assert.Contains("Subject: Your certificate", received.Result);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void AFormattedTextImageOfAFractionalSizeIsReadBackInACommaCulture()
        {
            // 240 by 96 pixels is 2.5 by 1 inches; written as "2,5" the image came back as text.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                string flipper = Garrora.Notes.FormattedTextConversionHelper.GetFlipperFromHTML("<p>Plan <img src=\"plan.png\" width=\"240\" height=\"96\"></p>");
                Assert.Contains("<img src=\"plan.png\" width=\"240\" height=\"96\"", Garrora.Notes.FormattedTextConversionHelper.GetHTMLFromFlipper(flipper));
            }
            finally
            {
                // The culture belongs to the thread, so it is restored even when an assertion
                // throws.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
