/*
 * Sends short text messages to the configured remote server without blocking the caller.
 * SendMessageToRemote normalises Settings.Remote2.RemoteURL with GetURL and checks that the result
 * is an absolute URI. It then hands a PostPackage to SendWebRequest on a new thread. A blank or
 * malformed address sends nothing.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;

namespace Garrora.Remote
{
    /// <summary>
    /// Bundles the arguments for SendWebRequest, because a thread start method receives a single
    /// object.
    /// </summary>
    public class PostPackage
    {
        public string URL { get; set; }
        public string Message { get; set; }
        public int? UserID { get; set; }
    }

    public class PackageCommunication
    {
        /// <summary>
        /// Accepts a hostname (remote.example) or an address with a path (203.0.113.10/remote).
        /// </summary>
        /// <param name="RemoteURL"></param>
        private static string GetURL(string RemoteURL)
        {
            string Host = RemoteURL;

            if (!Host.ToLower().StartsWith("http://"))
            {
                Host = String.Format("http://{0}", Host);
            }

            return String.Format("{0}/{1}", Host, "Message/CS");
        }

        public static void SendMessageToRemote(string message, int? userId)
        {
            string RemoteURL = Settings.Remote2.RemoteURL;

            if (!String.IsNullOrWhiteSpace(RemoteURL))
            {
                var RemoteAddress = GetURL(RemoteURL);

                if (Uri.IsWellFormedUriString(RemoteAddress, UriKind.Absolute))
                {
                    PostPackage Package = new PostPackage()
                    {
                        URL = RemoteAddress,
                        Message = message,
                        UserID = userId
                    };

                    // A new foreground thread is started for each message. Failures inside it are
                    // swallowed, so the caller never learns whether the post arrived.
                    Thread tThread = new Thread(SendWebRequest);

                    tThread.Start(Package);
                }
            }
        }

        private static void SendWebRequest(object package)
        {
            try
            {
                PostPackage p = package as PostPackage;

                if (p != null)
                {
                    Uri Address = new Uri(p.URL);

                    // The message and user id become a form body: message a b with user id 5 gives
                    // m=a%20b&uid=5, and a null message is sent as m=.
                    string data = "m=" + Uri.EscapeDataString(p.Message ?? "");

                    if (p.UserID.HasValue)
                    {
                        data += "&uid=" + p.UserID.Value.ToString();
                    }

                    byte[] PostBytes = UTF8Encoding.UTF8.GetBytes(data);

                    WebRequest req = WebRequest.Create(Address);

                    req.Method = "POST";
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.ContentLength = PostBytes.Length;
                    // This header takes the user id from TContext.Current at send time. It is
                    // separate from the uid form value.
                    req.Headers.Add("CS4_USERID", TContext.Current.UserInfo.UserID.ToString());

                    // The response is read only to close the connection; all errors are swallowed.
                    using (Stream stream = req.GetRequestStream())
                    {
                        stream.Write(PostBytes, 0, PostBytes.Length);
                    }
                    using (WebResponse resp = req.GetResponse())
                    {
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
