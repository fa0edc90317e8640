using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.Xero.Exceptions
{
    /// <summary>
    /// Thrown when the accounting package refuses the credentials or access (401, 403).
    /// </summary>
    [Serializable()]
    public class XPUnauthorisedException : AccountingProviderException
    {
        public XPUnauthorisedException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Thrown when the accounting package's request rate limit is exceeded (429).
    /// </summary>
    [Serializable()]
    public class XPRateExceededException : AccountingProviderException
    {
        public XPRateExceededException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Thrown when the requested record does not exist in the accounting package (404).
    /// </summary>
    [Serializable()]
    public class XPNotFoundException : AccountingProviderException
    {
        public XPNotFoundException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Thrown when the accounting package is unavailable (503).
    /// </summary>
    [Serializable()]
    public class XPNotAvailableException : AccountingProviderException
    {
        public XPNotAvailableException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Thrown when the accounting package fails with an internal error (500).
    /// </summary>
    [Serializable()]
    public class XPInternalServerErrorException : AccountingProviderException
    {
        public XPInternalServerErrorException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Thrown when the accounting package does not implement the request (501).
    /// </summary>
    [Serializable()]
    public class XPNotImplementedException : AccountingProviderException
    {
        public XPNotImplementedException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Thrown when a precondition of the request fails (412).
    /// </summary>
    [Serializable()]
    public class XPPreconditionFailedException : AccountingProviderException
    {
        public XPPreconditionFailedException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Thrown for an accounting package error that has no more specific exception.
    /// </summary>
    [Serializable()]
    public class XPUnknownException : AccountingProviderException
    {
        public XPUnknownException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Thrown when the accounting package rejects a document; ValidationErrors holds its messages.
    /// </summary>
    [Serializable()]
    public class XPValidationException : AccountingProviderException
    {
        public XPValidationException(string message, Exception inner, List<string> validationErrors) : base(message, inner)
        {
            ValidationErrors = validationErrors ?? new List<string>();
        }

        public List<string> ValidationErrors { get; private set; }
    }
}
