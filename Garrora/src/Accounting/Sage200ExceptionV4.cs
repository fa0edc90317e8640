/*
 * Sage 200 exception types, both rooted in AccountingProviderException; every constructor only
 * forwards to its base.
 */
using System;

namespace Garrora.Accounting
{
	public class Sage200Exception : AccountingProviderException
	{
		public Sage200Exception(string message) : base(message)
		{
		}

		public Sage200Exception(string message, Exception inner) : base(message, inner)
		{
		}
	}

	/// <summary>
	/// Derives from Sage200Exception, so any handler catching Sage200Exception also catches this
	/// type.
	/// </summary>
	public class Sage200FeatureNotPermittedException : Sage200Exception
	{
		public Sage200FeatureNotPermittedException(string message) : base(message)
		{
		}

		public Sage200FeatureNotPermittedException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
