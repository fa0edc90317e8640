/*
 * Sends form-encoded POST requests to the sync server and returns each reply body as text. The
 * request path is appended to a base URL and identification headers are added; IO and web failures
 * are rethrown as SkynetException, with timeouts given their own error code. Every successful call
 * is timed: calls over 120 seconds are written to the remote audit log, and for
 * "/importMultiObject" the shared Sync.BatchSize is adjusted in steps of 10. SkynetReport keeps
 * incoming and outgoing counters per type, but only for types registered first through
 * AddReportTypes.
 */
using Garrora.Data;
using Garrora.Skynet;
using Core;
using Core.Exceptions;

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Text;
using System.Windows.Forms;

namespace Garrora.Skynet {
	public class DeviceRequest {
		public static System.Func<string> GetSyncronisingApplicationVersion { get; set; }
		public static int SessionID = 0;
		public static string GarroraVersion = "unknown";

		public static string doRequest(string method, string postData, string dbGUID) {
			return doRequest(method, postData, dbGUID, 0);
		}

		public static string doRequest(string method, string postData, string dbGUID, int contactID) {
			return doRequest(method, postData, dbGUID, contactID, 0, false);
		}



		/// <summary>
		/// The body is ASCII-encoded, so any character outside ASCII is replaced before sending,
		/// and ContentLength is taken from the encoded byte count.
		/// </summary>
		public static string doRequest(string method, string postData, string dbGUID, int contactID, int timeOutInSeconds=0, bool resetNonReceivedObjects = false) {
			byte[] data = (new System.Text.ASCIIEncoding()).GetBytes(postData);
			var locskynetURL = new Url().SkynetURL;
			if (Settings.Skynet.UseSSL) {
				locskynetURL = locskynetURL.Replace("http://", "https://");
			}
			System.Net.HttpWebRequest req = (System.Net.HttpWebRequest) System.Net.WebRequest.Create(string.Format("{0}{1}", locskynetURL, method));
			req.Timeout = 300000; // millseconds - 5 minutes
			req.Method = "POST";
			req.Headers.Add(TConst.REST.Header_IsREST + ": true");
			req.Headers.Add(TConst.REST.Header_ContactID + ": " + contactID);
			req.Headers.Add(TConst.REST.Header_Application + ": nic certification windows field");
			req.Headers.Add(TConst.REST.Header_Client + ": Windows Device");
			req.Headers.Add(TConst.REST.Header_ClientDBGUID + ": " + Settings.Certification.Device.ClientDBGUID);

			var appVersion = "1.0.0.0";
			if(GetSyncronisingApplicationVersion != null) {
				appVersion = GetSyncronisingApplicationVersion();
			}
			req.Headers.Add(TConst.REST.Header_AppVersion + ": " + appVersion);
			req.Headers.Add(TConst.REST.Header_SyncVersion + ": " + Settings.Certification.Device.ServerSyncVersion.ToString());
			if (resetNonReceivedObjects) {
				req.Headers.Add(TConst.REST.Header_ResetObjects + ": true");
			}
			
			// The database GUID header is added only when dbGUID is non-empty; pairing through
			// SubmitPin passes "" and so sends none.
			if (!string.IsNullOrEmpty(dbGUID)) {
				req.Headers.Add(string.Format("{0}: {1}", TConst.REST.Header_DatabaseGUID, dbGUID));
			}

			req.ContentType = "application/x-www-form-urlencoded";
			req.ContentLength = data.Length;
			string responseString = "";
			try {
				// For example, 30 gives 30000 ms, while 0 or any negative value falls back to
				// Settings.Skynet.HttpTimeout seconds.
				if (timeOutInSeconds > 0) {
					req.Timeout = timeOutInSeconds * 1000;
				}
				else {
					req.Timeout = Garrora.Settings.Skynet.HttpTimeout * 1000;
				}
				using (System.IO.Stream stream = req.GetRequestStream()) {
					stream.Write(data, 0, data.Length);
				}
				// Timing starts after the body has been written to the request stream, so the
				// measured time is the wait for the response plus reading it.
				var stopwatch = new System.Diagnostics.Stopwatch();
				stopwatch.Start();
				System.Net.HttpWebResponse resp = (System.Net.HttpWebResponse)req.GetResponse();
				using (System.IO.StreamReader sr = new System.IO.StreamReader(resp.GetResponseStream())) {
					responseString = sr.ReadToEnd();
				}
				resp.Close();
				stopwatch.Stop();
				var transferTime = stopwatch.Elapsed.TotalSeconds;
				var responseSize = responseString.Length;
				var postDataSize = postData.Length;

				// Above 30 seconds the batch shrinks and below 10 seconds it grows; between the
				// two it is left alone. For example, a 45-second import at BatchSize 50 gives 40,
				// and a 5-second one gives 60.
				if (transferTime > 30) {
					// This was a slow transfer. 
					// That is bad, but we can use this information to help resolve this.
					if (transferTime > 120) {
						// This was a really slow transfer.
						// Record this happening so that it can be fed back up in the cloud.
						var logMessage = $"Long transfer: {postDataSize} Up, {responseSize} Down in {transferTime} Seconds. {method} {dbGUID}";
						Garrora.Data.TAudit.RemoteWrite(TConst.eRemoteAuditType.Skynet, logMessage);
					}
					if (method=="/importMultiObject") {
						// We are importing objects.  We are performing too slow.
						// Make the batch size smaller
						if (Sync.BatchSize>Sync.MinBatchSize) {
							Sync.BatchSize = Sync.BatchSize - 10;
						}
					}
				} 
				if (transferTime<10 && method=="/importMultiObject") {
					// We have time enough to send up a bigger request
					if (Sync.BatchSize<Sync.MaxBatchSize) {
						Sync.BatchSize = Sync.BatchSize + 10;
					}
				}
			}
			catch (System.IO.IOException ioEx) {
				throw new SkynetException(Core.eSkynetError.SkynetIOException, "Skynet error talking to [" + locskynetURL + "]", ioEx);
			}
			catch (System.Net.WebException netEx) {
				if (netEx.Status == System.Net.WebExceptionStatus.Timeout) {
					throw new SkynetException(Core.eSkynetError.SkynetIOTimeOutException, "Timeout talking to [" + locskynetURL + "]", netEx);
				}
				else {
					throw new SkynetException(Core.eSkynetError.SkynetIOException, "Skynet error talking to [" + locskynetURL + "]", netEx);
				}
			}
			// The raw body is returned, including any surrounding double quotes, which callers
			// strip themselves.
			return responseString;
		}



	}
}

namespace Garrora.Skynet {
	public class SkynetReport {
		public class DirectionCount {
			public int Count { get; set; }
		}

		public enum eDirection {
			Both,
			Incoming,
			Outgoing
		}

		public class CounterObject {
			public DirectionCount Incomming { get; set; } = new DirectionCount() ;
			public DirectionCount Outgoing { get; set; } = new DirectionCount() ;		
		}

		/// <summary>
		/// Holds the current objects to report this session.
		/// </summary>
		
		private Dictionary<Type, CounterObject> Types = new Dictionary<Type, CounterObject>();

		/// <summary>
		/// Types that are already registered are skipped, so their existing counts are kept and not
		/// reset.
		/// </summary>
		public void AddReportTypes(params Type[] types ) {
			foreach(Type ccc in types) {
				if (!Types.ContainsKey(ccc)) {
					Types.Add(ccc, new CounterObject());
				}
			}

		}


		/// <summary>
		/// Returns null for a type that was never registered.
		/// </summary>
		public CounterObject GetReportForType(Type t) {
			if (Types.ContainsKey(t)) {
				return Types[t];
			}
			return null;
		}

		/// <summary>
		/// Any direction other than Incoming, including Both, counts as outgoing. Calls for
		/// unregistered types change nothing.
		/// </summary>
		public void RecordType(eDirection direction, Type t) {
			if (Types.ContainsKey(t)) {
				var counter = Types[t];

				if (direction == eDirection.Incoming) {
					counter.Incomming.Count++;
				}
				else {
					counter.Outgoing.Count++;
				}
			}
		}

		/// <summary>
		/// The count is added as given, so a negative value lowers the total.
		/// </summary>
		public void RecordType(eDirection direction, Type t, int count) {
			if (Types.ContainsKey(t)) {
				var counter = Types[t];

				if (direction == eDirection.Incoming) {
					counter.Incomming.Count+=count;
				}
				else {
					counter.Outgoing.Count+=count;
				}
			}
		}


	}
}
