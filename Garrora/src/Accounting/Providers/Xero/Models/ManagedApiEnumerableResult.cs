/*
 * Carries a sequence of items from an API call with that call's error details. HasError depends
 * only on ErrorReason, which the constructor sets to None.
 */
using System;
using System.Collections.Generic;
using Garrora.Accounting.Providers.Xero.Enums;
using Garrora.Accounting.Providers.Xero.Interfaces;

namespace Garrora.Accounting.Providers.Xero.Models
{
	public class ManagedApiEnumerableResult<T> : IManagedApiResult
	{
		public IEnumerable<T> Result { get; set; }



		#region Implementation of IManagedApiResult

		public ErrorReason ErrorReason { get; set; }

		public bool HasError
		{
			get
			{
				// Any reason other than None counts as an error, even while Exception is still
				// null.
				return ErrorReason != ErrorReason.None;
			}
		}

		public Exception Exception { get; set; }

		public List<string> ValidationErrors { get; set; }

		public List<string> Warnings { get; set; }

		#endregion

		public ManagedApiEnumerableResult()
		{
			ErrorReason = ErrorReason.None;

			// Both lists start empty, so callers can add messages without a null check.
			ValidationErrors = new List<string>();
			Warnings = new List<string>();
		}
	}
}
