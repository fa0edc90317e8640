/*
 * Keeps the outcome of the most recent API query: error reason, exception, validation errors and
 * warnings. The constructor starts at ErrorReason.None with empty lists.
 */
using Garrora.Accounting.Providers.Xero2.Enums;
using Garrora.Accounting.Providers.Xero2.Interfaces;
using System;
using System.Collections.Generic;
using Xero.NetStandard.OAuth2.Api;
using Xero.NetStandard.OAuth2.Garrora;
using Xero.NetStandard.OAuth2.Client;
using Xero.NetStandard.OAuth2.Model.Accounting;

namespace Garrora.Accounting.Providers.Xero2.Models
{
    public class SimpleApiQueryClient : IApiQueryClient
    {

        /// <summary>
        /// Looks only at LastErrorReason, so a stored LastApiException with a reason of None still
        /// reads as no error.
        /// </summary>
        public bool ApiError { get => LastErrorReason != ErrorReason.None; }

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
