// Stand-in for the vendor's registration and activation service (the licence server that the
// SOAP client in Garrora.Soap.Registration calls): it can't be had here, and a licence server
// stand-in must never grant anything. It listens on the address given as the first argument
// (default http://127.0.0.1:8089/) and answers every SOAP request with a fault saying the
// request is refused, so activations, demo keys, paid-for and seat checks all fail as they do
// when the vendor refuses them. Point the program at it with the appSetting
// "RegistrationSoapServer" (for example http://127.0.0.1:8089/).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace LicenceServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8089/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                Console.WriteLine("Licence server stand-in refusing requests on " + prefix);
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    try
                    {
                        Answer(context);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// A SOAP 1.1 fault naming the operation that was refused.
        /// </summary>
        public static void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            string action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
            if (action.Length == 0)
            {
                Match element = Regex.Match(body, @"<(?:soap:)?Body[^>]*>\s*<(?:\w+:)?(\w+)");
                action = element.Success ? element.Groups[1].Value : "request";
            }
            string operation = action.Substring(action.LastIndexOf('/') + 1);
            Console.WriteLine("Refused " + operation + " from " + context.Request.RemoteEndPoint);

            string fault = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><soap:Fault>"
                + "<faultcode>soap:Client</faultcode>"
                + "<faultstring>" + WebUtility.HtmlEncode(operation) + ": the licence server refuses this request.</faultstring>"
                + "</soap:Fault></soap:Body></soap:Envelope>";
            byte[] bytes = Encoding.UTF8.GetBytes(fault);
            context.Response.StatusCode = 500;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }
    }
}
