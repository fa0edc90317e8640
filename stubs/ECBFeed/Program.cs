// Stand-in for the European Central Bank's daily euro reference-rate feed
// (http://www.ecb.europa.eu/stats/eurofxref/eurofxref-daily.xml) that ECBExchangeRate and
// LatestCurrencyRates (Garrora) download from that fixed address: it can't be had here. This small
// program listens on 127.0.0.1 and serves the feed from a file in its data folder:
//
//   mono ECBFeed.exe PORT DATAFOLDER
//
// with the day's rates in DATAFOLDER/eurofxref-daily.xml (the feed's own XML: a gesmes:Envelope
// holding a Cube with a time and one Cube per currency and rate). The program's web requests honour
// http_proxy, so http_proxy=http://127.0.0.1:PORT/ sends the fixed address here; a request then
// names the whole address (GET http://www.ecb.europa.eu/... HTTP/1.1), which HttpListener bound to
// 127.0.0.1 refuses, so the requests are read off a TCP listener. Any file of the data folder is
// served by its name; another name is not found.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ECBFeed
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: ECBFeed.exe PORT DATAFOLDER");
                return 2;
            }
            string folder = Path.GetFullPath(args[1]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("ECB feed stand-in on 127.0.0.1:" + port + ", serving " + folder);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Answer(client, folder)) { IsBackground = true }.Start();
            }
        }

        private static void Answer(TcpClient client, string folder)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                // The path of the proxy form (an absolute address) or of the origin form.
                string path = request.Length > 1 && Uri.TryCreate(request[1], UriKind.Absolute, out Uri uri) ? uri.AbsolutePath : request.Length > 1 ? request[1] : "";
                string file = Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(path.Split('?')[0])));
                bool found = request[0] == "GET" && Path.GetFileName(file) != "" && File.Exists(file);
                byte[] body = found ? File.ReadAllBytes(file) : Encoding.ASCII.GetBytes("Not found");
                Console.WriteLine(request[0] + " " + path + (found ? " 200" : " 404"));
                byte[] head = Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\nContent-Type: " + (found ? "text/xml" : "text/plain") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }
    }
}
