/*
 * Carries one API call's outcome: error reason, any exception, and lists of warnings and
 * validation errors.
 */
using System;
using System.Collections.Generic;

using Garrora.Accounting.Providers.Xero.Enums;

namespace Garrora.Accounting.Providers.Xero.Interfaces
{
    public interface IManagedApiResult
    {
        ErrorReason ErrorReason { get; set; }
        Exception Exception { get; set; }
        List<string> Warnings { get; set; }
        List<string> ValidationErrors { get; set; }
    }
}
