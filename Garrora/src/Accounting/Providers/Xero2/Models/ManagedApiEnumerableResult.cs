/*
 * Wraps a sequence of API results with an error reason, exception, validation errors and warnings.
 * The constructor starts at ErrorReason.None with empty lists, so callers can append messages
 * without null checks.
 */
using Garrora.Accounting.Providers.Xero2.Enums;
using Garrora.Accounting.Providers.Xero2.Interfaces;
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.Xero2.Models
{
    public class ManagedApiEnumerableResult<T> : IManagedApiResult
    {

        public IEnumerable<T> Result { get; set; }

        public ErrorReason ErrorReason { get; set; }

        /// <summary>
        /// Derived each time it is read, so setting ErrorReason back to None clears it whatever
        /// Exception holds.
        /// </summary>
        public bool HasError { get { return ErrorReason != ErrorReason.None; } }

        public Exception Exception { get; set; }

        public List<string> ValidationErrors { get; set; }

        public List<string> Warnings { get; set; }

        public ManagedApiEnumerableResult()
        {
            ErrorReason = ErrorReason.None;
            ValidationErrors = new List<string>();
            Warnings = new List<string>();
        }
    }
}
