/*
 * Holds the outcome of a post: a status, a message and a list of validation error texts, all fixed
 * at construction.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    public class QBOPostFeedback
    {
        #region properties
        public eQBOPostStatus PostStatus { get; private set; }
        public enum eQBOPostStatus
        {
            None,
            Success,
            ValidationErrors,
            Exception
        }
        public List<string> ValidationErrors { get; private set; }
        public string Message { get; private set; }
        #endregion

        #region constructors
        /// <summary>
        /// The shorter constructors pass an empty message and a new empty list, so ValidationErrors
        /// is non-null unless a caller passes null to the full constructor.
        /// </summary>
        public QBOPostFeedback(eQBOPostStatus status)
            : this(status, string.Empty, new List<string>())
        {
        }
        public QBOPostFeedback(eQBOPostStatus status, string message)
            : this(status, message, new List<string>())
        {
        }
        public QBOPostFeedback(eQBOPostStatus status, string message, List<string> validationErrors)
        {
            PostStatus = status;
            Message = message;
            ValidationErrors = validationErrors;
        }
        #endregion
    }

}
