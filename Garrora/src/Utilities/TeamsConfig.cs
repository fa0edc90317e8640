/*
 * Posts a message card as JSON to a channel webhook URL through one HttpClient shared by all
 * instances. TeamsPost, Section and Fact give the card's shape. Json.NET serializes their
 * lowercase property names as written, so renaming them changes the payload.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Web;
using System.Net;
using Newtonsoft.Json;

namespace Garrora.Utilities
{
	public class TeamsConfig
	{

		private static HttpClient _Client = new HttpClient();

		public string TeamPostURL { get; set; }

		public TeamsConfig(string channelURL)
		{
			this.TeamPostURL = channelURL;
		}


		/// <summary>
		/// Blocks the caller until SendAsync, run on the thread pool, finishes; a failed request
		/// surfaces as an AggregateException.
		/// </summary>
		public bool Send(TeamsPost post)
		{
			Task<bool> _Task = Task.Run<bool>(() => { return SendAsync(post);  });
			return _Task.Result;
		}

		public async Task<bool> SendAsync(TeamsPost post)
		{
			string messageBodyJson = JsonConvert.SerializeObject(post);
			// This setting is process-wide and is assigned again on every send.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
			var httpContent = new StringContent(messageBodyJson);
			var response = await _Client.PostAsync(TeamPostURL, httpContent);

			// Only 200 OK counts as success; any other status, other 2xx codes included, gives
			// false.
			if (response.StatusCode == HttpStatusCode.OK)
				return true;
			else
				return false;
		}
	}
	public class TeamsPost
	{
		public string type { get; set; } = "MessageCard";
		public string context { get; set; } = "https://schema.org/extensions";
		public string summary { get; set; }
		public string themeColor { get; set; }
		public List<Section> sections { get; set; } = new List<Section>();
	}
	public class Section
	{
		public string activityImage { get; set; }
		public string activityTitle { get; set; }
		public string activitySubtitle { get; set; }
		public string text { get; set; }
		public List<Fact> facts { get; set; } = new List<Fact>();

	}

	public class Fact
	{
		public string name { get; set; }
		public string value { get; set; }
	}

}
