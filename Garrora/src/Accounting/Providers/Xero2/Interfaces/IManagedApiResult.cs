/*
 * Same shape as the Xero result, but typed to the Xero2 ErrorReason enum.
 */
using System;
using System.Collections.Generic;

using Garrora.Accounting.Providers.Xero2.Enums;

namespace Garrora.Accounting.Providers.Xero2.Interfaces
{
    public interface IManagedApiResult
    {
        ErrorReason ErrorReason { get; set; }
        Exception Exception { get; set; }
        List<string> Warnings { get; set; }
        List<string> ValidationErrors { get; set; }
    }
}
