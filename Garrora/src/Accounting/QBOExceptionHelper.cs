/*
 * Maps an exception raised by the Intuit IPP library to a QBOException with a matching error code
 * and a user-facing message, and keeps the original as the inner exception. HandleException only
 * builds and returns the result, so callers must throw it themselves.
 */
using Intuit.Ipp.Exception;
using System;

namespace Garrora.Accounting
{
    public static class QBOExceptionHelper
    {
        public static Exception HandleException(Exception ex)
        {
            // The type tests run in order and the first match wins. If one of these exception
            // types derives from another, putting the broader check first would capture the
            // narrower case and change the returned code.
            if (ex is InvalidTokenException)
            {
                return new QBOException(QBOException.eQBOExecptionErrorCode.InvalidToken, "Connection was not authorised, please check your QuickBooks Online setup in settings.\n\nInvalid Token : " + ex.Message, ex);
            }

            if (ex is ThrottleExceededException)
            {
                return new QBOException(QBOException.eQBOExecptionErrorCode.Throttling, "Connection was refused due to connection throttling by QuickBooks Online.\n\nThrottling : " + ex.Message, ex);
            }

            if (ex is ChannelTerminatedException)
            {
                return new QBOException(QBOException.eQBOExecptionErrorCode.ConnectionTerminated, "The connection between Garrora Service and QuickBooks Online was terminated.\n\nTerminated Connection : " + ex.Message, ex);
            }

            if (ex is CommunicationException)
            {
                return new QBOException(QBOException.eQBOExecptionErrorCode.CommunicationError, "The communication between Garrora Service and QuickBooks Online was interrupted.\n\nInterrupted Communication : " + ex.Message, ex);
            }

            if (ex is ServerTooBusyException)
            {
                return new QBOException(QBOException.eQBOExecptionErrorCode.ServerTooBusy, "The QuickBooks Online server was too busy, and unable to service your request.\n\nToo Busy : " + ex.Message, ex);
            }

            if (ex is ServiceReturnedNoInformationException)
            {
                return new QBOException(QBOException.eQBOExecptionErrorCode.ServiceContextMissing, "Service context information was blank, please check your QuickBooks Online setup.\n\nMissing Service Context : " + ex.Message, ex);
            }

            // Validation details pass straight through after a short prefix.
            if (ex is ValidationException)
            {
                return new QBOException(QBOException.eQBOExecptionErrorCode.Validation, "Validation error.\n\n" + ex.Message, ex);
            }

            // Any other exception, including non-Intuit ones, falls through to Unknown with its
            // message unchanged.
            return new QBOException(QBOException.eQBOExecptionErrorCode.Unknown, ex.Message, ex);

        }
    }
}
