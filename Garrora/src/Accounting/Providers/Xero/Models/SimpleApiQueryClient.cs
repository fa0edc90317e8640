/*
 * Holds the error state of the most recent API query: its reason, exception, validation errors and
 * warnings, starting with no error and empty lists.
 */
using System;
using System.Collections.Generic;
using Garrora.Accounting.Providers.Xero.Enums;
using Garrora.Accounting.Providers.Xero.Interfaces;

namespace Garrora.Accounting.Providers.Xero.Models
{
	public class SimpleApiQueryClient : IApiQueryClient
	{
		public bool ApiError
		{
			get
			{
				// ApiError reads LastErrorReason alone, so LastApiException does not affect it.
				return LastErrorReason != ErrorReason.None;
			}
		}

		public Exception LastApiException { get; set; }

		public ErrorReason LastErrorReason { get; set; }

		public List<string> LastValidationErrors { get; set; }

		public List<string> LastWarnings { get; set; }

		public SimpleApiQueryClient()
		{
			LastErrorReason = ErrorReason.None;

			LastValidationErrors = new List<string>();
			LastWarnings = new List<string>();
		}
	}
}
