/*
 * Sends HTTP requests through HttpWebRequest and returns each response body as a string. The GET
 * method reads whatever the server returns, and the POST method first writes a JSON string as a
 * UTF-8 body and then checks the status. Neither method keeps state, so calls can come in any
 * order.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Garrora.HubSpot
{
    public class APIConnection
    {
        public string hubSpotConnectionGet(string requestUriString)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUriString);
            httpWebRequest.Method = "GET";
            httpWebRequest.ContentType = "application/json; charset=utf-8";
            // GetResponse throws WebException for error statuses such as 404 or 500, so that
            // exception reaches the caller and no body is read.
            HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse();
            string result = null;

            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                result = reader.ReadToEnd();
            }

            response.Close();
            return result;
        }

        public string hubSpotConnectionsPost(string requestUriString, string json)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(requestUriString);
            req.Method = "POST";
            req.ContentType = "application/json; charset=utf-8";
            UTF8Encoding encoding = new UTF8Encoding();

            byte[] bytes = encoding.GetBytes(json);

            // ContentLength counts bytes, not characters: "é" is one char but two UTF-8 bytes, so
            // using json.Length would cut the body short.
            req.ContentLength = bytes.Length;

            using (Stream stream = req.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            string result = String.Empty;

            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            {
                // Only statuses that GetResponse lets through reach this check: 200 and 204 pass,
                // while 201 or 202 raise ApplicationException.
                if ((resp.StatusCode != HttpStatusCode.OK) && (resp.StatusCode != HttpStatusCode.NoContent))
                {
                    throw new ApplicationException(string.Format("Request failed. Received HTTP {0}", resp.StatusCode));
                }

                using (Stream responseStream = resp.GetResponseStream())
                {
                    if (responseStream != null)
                    {
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }

                resp.Close();
            }

            return result;
        }
    }
}
