/*
 * Holds one query's result list under a string id, with its own copies of the connection's two
 * object caches and an expiry that Touch sets 30 seconds past the current time. The two generic
 * classes differ only in their element constraint, and both set Guid and Results before copying
 * the caches from the context info.
 */
using System;
using System.Collections.Generic;
using Garrora.Data.X.Amalgamation;

namespace Garrora.Data.X.ResultCaching
{
	internal abstract class XCachedResultBase
	{
		private const int RESULT_EXPIRY_SECONDS = 30;

		public string Guid { get; protected set; }

		public void Touch()
		{
			Expiry = DateTime.Now.AddSeconds(RESULT_EXPIRY_SECONDS);
		}

		/// <summary>
		/// Stays at DateTime.MinValue until Touch is first called.
		/// </summary>
		public DateTime Expiry { get; private set; }

		public Dictionary<string, PermanentCache> XObjectCache_ConnectionSpecific { get; set; }
		public Dictionary<string, PermanentCache> XObjectCache_UserSpecific { get; set; }

		/// <summary>
		/// Each source dictionary is copied into a new one, so keys later added to or removed from
		/// the connection's dictionaries do not change this result; a missing source gives an empty
		/// dictionary rather than null.
		/// </summary>
		protected void SetConnectionSpecificCaches(TContext.TContextInfo contextInfo)
		{
			if (contextInfo.ConnectionSpecificData != null && contextInfo.ConnectionSpecificData.XObjectCache_ConnectionSpecific != null)
			{
				XObjectCache_ConnectionSpecific = new Dictionary<string, PermanentCache>(contextInfo.ConnectionSpecificData.XObjectCache_ConnectionSpecific);
			}
			else
			{
				XObjectCache_ConnectionSpecific = new Dictionary<string, PermanentCache>();
			}

			if (contextInfo.ConnectionSpecificData != null && contextInfo.ConnectionSpecificData.XObjectCache_UserSpecific != null)
			{
				XObjectCache_UserSpecific = new Dictionary<string, PermanentCache>(contextInfo.ConnectionSpecificData.XObjectCache_UserSpecific);
			}
			else
			{
				XObjectCache_UserSpecific = new Dictionary<string, PermanentCache>();
			}
		}
	}

	internal class XCachedResult<T> : XCachedResultBase where T : XBase
	{
		public List<T> Results { get; private set; }

		public XCachedResult(List<T> results, string guid, TContext.TContextInfo contextInfo)
		{
			Guid = guid;
			Results = results;

			SetConnectionSpecificCaches(contextInfo);
		}
	}

	internal class XACachedResult<T> : XCachedResultBase where T : XABase, new()
	{
		public List<T> Results { get; private set; }

		public XACachedResult(List<T> results, string guid, TContext.TContextInfo contextInfo)
		{
			Guid = guid;
			Results = results;

			SetConnectionSpecificCaches(contextInfo);
		}
	}
}
