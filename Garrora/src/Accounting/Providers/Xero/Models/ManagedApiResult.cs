/*
 * Wraps a single result value from an API call with the call's error details, in the same shape as
 * the enumerable variant.
 */
using System;
using System.Collections.Generic;
using Garrora.Accounting.Providers.Xero.Enums;
using Garrora.Accounting.Providers.Xero.Interfaces;

namespace Garrora.Accounting.Providers.Xero.Models
{
	public class ManagedApiResult<T> : IManagedApiResult
	{
		public T Result { get; set; }



		#region Implementation of IManagedApiResult

		public ErrorReason ErrorReason { get; set; }

		public bool HasError
		{ 
			get
			{
				// HasError has no stored value of its own, so setting ErrorReason back to None
				// clears it.
				return ErrorReason != ErrorReason.None;
			}
		}

		public Exception Exception { get; set; }

		public List<string> ValidationErrors { get; set; }

		public List<string> Warnings { get; set; }

		#endregion

		public ManagedApiResult()
		{
			ErrorReason = ErrorReason.None;

			// Both lists start empty, so messages can be added at once.
			ValidationErrors = new List<string>();
			Warnings = new List<string>();
		}
	}
}
