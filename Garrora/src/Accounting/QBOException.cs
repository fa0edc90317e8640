/*
 * An accounting-provider exception for QuickBooks Online failures. It carries a category code
 * beside the message, so callers can branch on the kind of failure without parsing text.
 */
using System;

namespace Garrora.Accounting
{
    public class QBOException : AccountingProviderException
    {
        /// <summary>
        /// Unknown is the first member, so it is the enum's default value.
        /// </summary>
        public enum eQBOExecptionErrorCode
        {
            Unknown,

            InvalidToken,
            Throttling,
            ConnectionTerminated,
            CommunicationError,
            ServerTooBusy,
            ServiceContextMissing,
            Validation
        }

        public eQBOExecptionErrorCode ErrorCode { get; private set; }

        public QBOException(eQBOExecptionErrorCode errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
            
        }
        public QBOException(eQBOExecptionErrorCode errorCode, string message, Exception inner) : base(message, inner)
        {
            ErrorCode = errorCode;

        }
    }
}
