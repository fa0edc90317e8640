using System;
using System.Collections.Generic;

using Xero.NetStandard.OAuth2.Client;
using Xero.NetStandard.OAuth2.Model.Accounting;

namespace Garrora.Accounting.Providers.Xero2.Models
{
    /// <summary>
    /// Result of one posting attempt: status, message, validation errors and warnings.
    /// </summary>
    public class XeroPostFeedback
    {
        public enum eXeroPostStatus
        {
            Success,            //  No issues posting
            ValidationErrors,   //  Validation errors - so Xero didn't post
            Unauthorised,       //  We're not allowed to post
            Exception
        }

        /// <summary>
        /// Starts as Guid.Empty, not null, so "no id" reads as an empty Guid.
        /// </summary>
        public Guid? PostedItemId { get; set; } = Guid.Empty;

        // The outcome of our attempts to post a document to Xero
        public eXeroPostStatus PostStatus { get; private set; }
        // If we have any, e.g. where eXeroPostStatus == ValidationErrors
        public List<string> ValidationErrors { get; private set; }

        public List<string> Warnings { get; private set; }

        // If we have one, e.g. where eXeroPostStatus == Exception
        public string Message { get; private set; }

        public XeroPostFeedback(eXeroPostStatus status)
            : this(status, string.Empty, new List<string>(), new List<string>(), false)
        { }
        public XeroPostFeedback(eXeroPostStatus status, string message)
            : this(status, message, new List<string>(), new List<string>(), false)
        { }
        /// <summary>
        /// A null error list becomes empty; Warnings is passed as null on this path only.
        /// </summary>
        public XeroPostFeedback(eXeroPostStatus status, string message, List<ValidationError> validationErrors)
            : this(status, message, (validationErrors ?? new List<ValidationError>()).ConvertAll(v => v.Message), null, false)
        { }
        /// <summary>
        /// The bool parameter is never read; it only keeps this signature distinct from the others.
        /// </summary>
        public XeroPostFeedback(eXeroPostStatus status, string message, List<string> validationErrors, List<string> warnings, bool justToMakeTheSignaturesDifferentJeez)
        {

            PostStatus = status;
            Message = message;
            ValidationErrors = validationErrors;
            Warnings = warnings;
        }
    }
}
