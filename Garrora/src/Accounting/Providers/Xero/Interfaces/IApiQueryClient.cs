/*
 * Exposes the last API call's error state: reason, exception, warnings and validation messages,
 * plus a read-only ApiError flag.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.Xero.Interfaces
{
    public interface IApiQueryClient
    {
        #region errors
        Enums.ErrorReason LastErrorReason { get; set; }
        bool ApiError { get; }
        Exception LastApiException { get; set; }
        List<string> LastWarnings { get; set; }
        List<string> LastValidationErrors { get; set; }
        #endregion
    }
}
