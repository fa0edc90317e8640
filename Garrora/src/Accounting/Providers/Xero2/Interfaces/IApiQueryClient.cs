/*
 * Same error-state members as the Xero version, but LastErrorReason uses the Xero2 ErrorReason
 * with its extra values.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.Xero2.Interfaces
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
