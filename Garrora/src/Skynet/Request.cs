using System;
using System.Net;
using System.Text;
using Garrora.Data;
using System.IO;
using System.Threading;
using System.Web;
using System.Diagnostics;
using System.Timers;
using Core;
using Core.Exceptions;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace Garrora.Skynet
{
    public class Request
    {
        const string cloudName = "Garrora Cloud";

        // incoming and outcoming session / header data
        public static int    SessionID  = 0;                // incoming sessionNumber - incremented by Garrora Cloud once, after a first ever sync is completed. If sync fails the same sync uses the same sessionID.
        public static string GarroraVersion = "unknown";		// Garrora version, which is a sort of app guid

		public delegate void EndRequestCallbackDelegate(string s);
        
        public static string doRequest(string method, string postData, string dbGUID)
        {
            return doRequest(method, postData, dbGUID, "", 0);
        }

        public static string doRequest(string method, string postData, string dbGUID, int contactID, int timeOutInSeconds = 0, bool fromTracking = false)
        {
            return doRequest(method, postData, dbGUID, "", contactID, timeOutInSeconds, fromTracking);
        }

        public static string doRequest(string method, string postData, string dbGUID, string originatorDBGUID, int contactID, int timeOutInSeconds = 0, bool fromTracking = false)
        {
            double elapsed;
            Int32 downloadbytes;
            Int32 uploadbytes;

            string app = "garrora4 desktop";
            if (TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.NIC && TContext.Current.ApplicationFlavour.Minor == Core.eMinorFlavour.NC)
                app = "nic certification desktop";
            else if (TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.NIC && TContext.Current.ApplicationFlavour.Minor == Core.eMinorFlavour.Garrora)
                app = "garrora certification desktop";

            byte[] data = new ASCIIEncoding().GetBytes(postData);

            string skynetURL = new Url().SkynetURL;

            // 26.05.2016 force https if the setting has been turned on
            bool useSSL = Settings.Skynet.UseSSL;
            if (useSSL)
            {
                skynetURL = skynetURL.Replace("http://", "https://");
            }

            // 16.12.2013, switch to using the full skynetURL which likely wont have changed at this point
            System.Net.HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("{0}{1}", skynetURL, method));

            // 09.06.2016 cert checking needs a callback to handle validating SSL certs (Garrora certs are self signed);
            // it is set on this request alone, so other hosts the process talks to keep the normal check
            if (useSSL)
                request.ServerCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) => true;

            // 09.05.2012 - default timeout is 50 secs - bumped up to 300 secs for now
            request.Timeout = 5 * 60 * 1000;

            request.Method = "POST";

			// fromtracking is to stop an infinite loop of tracking pings, as in the detection system data needing to go to skynet causing the sync to happen, which causes the detection system to check if data needs to be sent
			// it is also not added to the sync record system
			if (fromTracking)
                request.Headers.Add(TConst.REST.Header_IsTracking + ": true");

            // 20.05.2013 - Garrora Cloud now handles a REST web service endpoint - this header is set to true now, to show we save connections to the main HTML endpoint

            request.Headers.Add(TConst.REST.Header_IsREST + ": true");
            request.Headers.Add(TConst.REST.Header_ContactID + ": " + contactID.ToString());
            request.Headers.Add(TConst.REST.Header_Client + ": garrora4");
            request.Headers.Add(TConst.REST.Header_SyncSessionNumber + ": " + Convert.ToInt32(SessionID).ToString());
            request.Headers.Add(TConst.REST.Header_GarroraVersion + ": " + GarroraVersion);
            request.Headers.Add(TConst.REST.Header_EPUpdate + ": " + (Settings.JobSheets.UpdateEPWhenJobUpdated ? "true" : "false"));
			request.Headers.Add(TConst.REST.Header_Application + ": " + app);
            if (Settings.Skynet.Garrora4.SyncV5)
			    request.Headers.Add(TConst.REST.Header_SyncVersion + ": " + Settings.Skynet.Garrora4.syncVersion.ToString());
            request.Headers.Add(TConst.REST.Header_TestMode + ": false");
            if (!string.IsNullOrEmpty(originatorDBGUID))
                request.Headers.Add(TConst.REST.Header_ClientDBGUID + ": " + originatorDBGUID);

            if (!string.IsNullOrEmpty(dbGUID))
                request.Headers.Add(string.Format("{0}: {1}", TConst.REST.Header_DatabaseGUID, dbGUID));

            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;

            string responseString = "";
			
			Stopwatch stopWatch =  new Stopwatch();
            stopWatch.Start();
			
			try
			{
                // 16.12.2013, we do allow the caller to set timeouts though - it can now decide to wait however long it wants 

                if (timeOutInSeconds > 0)
                    request.Timeout = timeOutInSeconds * 1000;
                else
                    request.Timeout = Settings.Skynet.HttpTimeout * 1000;

                using (Stream stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);

                HttpWebResponse webresponse = null;

                Stopwatch stopWatch2 = new Stopwatch();

                stopWatch2.Start();

                using (webresponse = (HttpWebResponse)request.GetResponse())
                using (StreamReader webstreamreader = new StreamReader(webresponse.GetResponseStream()))
                    responseString = webstreamreader.ReadToEnd();
                webresponse.Close();

                elapsed = stopWatch2.Elapsed.TotalSeconds;
                downloadbytes = responseString.Length;
                uploadbytes = postData.Length;

                // if we take a burn time of 30 secs
                if (elapsed > 30.0D)
                {
                    if (elapsed > 120)
                    {
                        string message = string.Format("Long transfer: {0} Up, {1} Down in {2} Seconds. {3} {4}", uploadbytes, downloadbytes, elapsed, method, dbGUID);
                        TAudit.RemoteWrite(TConst.eRemoteAuditType.Skynet, message);
                    }

                    // and the method sent was importMutliObject
                    if (method == "/importMultiObject" && Sync.BatchSize > Sync.MinBatchSize)
                        Sync.BatchSize -= 10;
                }

                if (elapsed < 10.0D && method == "/importMultiObject" && Sync.BatchSize < Sync.MaxBatchSize)
                    Sync.BatchSize += 10;

            }
			catch (IOException ex)
			{
                throw new SkynetException(eSkynetError.ConnectionFailed, "An error occurred connecting to Garrora Cloud, Please try again later\n(Error code 1)" + " [" + skynetURL + "]", ex);
			}
			catch (WebException ex)
			{
                if (ex.Status == WebExceptionStatus.Timeout)
                    throw new SkynetException(eSkynetError.Timeout, "A timeout occurred connecting to Garrora Cloud, Please try again later" + " [" + skynetURL + "]", ex);
                else
                    throw new SkynetException(eSkynetError.ConnectionFailed, "An error occurred connecting to Garrora Cloud, Please try again later\n(Error code 2)" + " [" + skynetURL + "]", ex);
			}
			catch (Exception ex)
			{
                throw new SkynetException(eSkynetError.Generic, "Skynet error talking to [" + skynetURL + "]", ex);
			}

            return responseString;
        }

        public static void beginRequest(string method, string postData, string dbGUID, int contactID, EndRequestCallbackDelegate endRequestCallback, Tools.SkynetASyncCompleteDelegate skynetCompleteDelegate)
        {
            byte[] data = new ASCIIEncoding().GetBytes(postData);

            string skynetURL = new Url().SkynetURL;

            // force https if the setting has been turned on
            if (Settings.Skynet.UseSSL)
                skynetURL = skynetURL.Replace("http://", "https://");

            System.Net.HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("{0}{1}", skynetURL, method));

            // 09.05.2012 - default timeout is 50 secs - bumped up to 300 secs for now
            request.Timeout = 5 * 60 * 1000;

            request.Method = "POST";

            // 20.05.2013 - Garrora Cloud now handles a REST web service endpoint - this header is set to true now, to show we save connections to the main HTML endpoint
            request.Headers.Add(TConst.REST.Header_IsREST + ": true");
            request.Headers.Add(TConst.REST.Header_ContactID + ": " + contactID.ToString());
            request.Headers.Add(TConst.REST.Header_Client + ": garrora4");
            if (!string.IsNullOrEmpty(dbGUID))
                request.Headers.Add(string.Format("{0}: {1}", TConst.REST.Header_DatabaseGUID, dbGUID));

            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;

            try
            {
                using (Stream stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);

                // fire the request off and wait for a callback - no point handling Timeout as we should not really need to - cross that bridge if we ever get to it
                IAsyncResult iAppResult = request.BeginGetResponse(new AsyncCallback(r =>
                    {
                        Tools.eSkynetASyncCompleteStatusCode code = Tools.eSkynetASyncCompleteStatusCode.OK;
                        Exception exception = null;

                        string responseString = "";

                        try
                        {
                            HttpWebResponse webresponse = (r.AsyncState as HttpWebRequest).EndGetResponse(r) as HttpWebResponse;
                            using (StreamReader webstreamreader = new StreamReader(webresponse.GetResponseStream()))
                                responseString = webstreamreader.ReadToEnd();

                            webresponse.Close();
                        }
                        catch (Exception ex)
                        {
                            exception = ex;
                            code = Tools.eSkynetASyncCompleteStatusCode.ExceptionInGetResponse;
                        }

                        if (!string.IsNullOrEmpty(responseString))
                        {
                            if (endRequestCallback == null)
                                code = Tools.eSkynetASyncCompleteStatusCode.NoCallbackSpecified;
                            else
                            {
                                try
                                {
                                    endRequestCallback(responseString);
                                }
                                catch (Exception ex)
                                {
                                    exception = ex;
                                    code = Tools.eSkynetASyncCompleteStatusCode.ExceptionInCallback;
                                }
                            }
                        }

                        if (skynetCompleteDelegate != null)
                            skynetCompleteDelegate(new Tools.SkynetASyncComplete(code, exception));
                    }), request);
            }
            catch (WebException ex)
            {
                throw new SkynetException(eSkynetError.ConnectionFailed, "An error occurred connecting to Garrora Cloud, Please try again later\n(Error code 3)" + " [" + skynetURL + "]", ex);
            }

            // we dont need a return result now - we go 'async'
        }
    }
}
