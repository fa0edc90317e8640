/*
 * Wraps a single API result with an error reason, exception, validation errors and warnings. The
 * constructor starts at ErrorReason.None with empty lists, so messages can be appended straight
 * away.
 */
using Garrora.Accounting.Providers.Xero2.Enums;
using Garrora.Accounting.Providers.Xero2.Interfaces;
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.Xero2.Models
{
    public class ManagedApiResult<T> : IManagedApiResult
    {

        public T Result { get; set; }

        public ErrorReason ErrorReason { get; set; }

        /// <summary>
        /// Computed from ErrorReason on every read; Exception being set does not make this true.
        /// </summary>
        public bool HasError { get { return ErrorReason != ErrorReason.None; } }

        public Exception Exception { get; set; }

        public List<string> ValidationErrors { get; set; }

        public List<string> Warnings { get; set; }

        public ManagedApiResult()
        {
            ErrorReason = ErrorReason.None;
            ValidationErrors = new List<string>();
            Warnings = new List<string>();
        }
    }
}
