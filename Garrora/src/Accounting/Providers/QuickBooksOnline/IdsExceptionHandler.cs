/*
 * Translates an IdsException raised by the QuickBooks data service into the post message, post
 * status and validation-error list that both Post methods return as QBOPostFeedback, choosing the
 * outcome from the type of the inner exception.
 */
using System;
using System.Collections.Generic;

using Intuit.Ipp.Data;
using Intuit.Ipp.DataService;
using Intuit.Ipp.Exception;
using Intuit.Ipp.QueryFilter;


namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    static class IdsExceptionHandler
    {
        public static void HandleIdsException(IdsException exc, ref string postmessage, ref QBOPostFeedback.eQBOPostStatus poststatus, List<string> validationErrors)
        {
            // With no inner exception the outer message is reported and the status is Exception.
            if (exc.InnerException == null)
            {
                postmessage = exc.Message;
                poststatus = QBOPostFeedback.eQBOPostStatus.Exception;
                return;
            }

            if (exc.InnerException is ValidationException)
            {
           
                ValidationException vExc = exc.InnerException as ValidationException;
                if (vExc.InnerExceptions != null && vExc.InnerExceptions.Count > 0)
                {
                    foreach (IdsError innerException in vExc.InnerExceptions)
                    {
                        // Each error becomes Detail, a space and ErrorCode, or Detail alone when
                        // the code is empty; in this branch postmessage keeps whatever the caller
                        // passed in.
                        if (!String.IsNullOrEmpty(innerException.ErrorCode))
                            validationErrors.Add(innerException.Detail + " " + innerException.ErrorCode);
                        else
                            validationErrors.Add(innerException.Detail);
                    }
                }else{
                    postmessage = vExc.Message;
                }

                // Validation failures get this status whether or not individual errors were
                // listed.
                poststatus = QBOPostFeedback.eQBOPostStatus.ValidationErrors;
                return;
            }
            else if (exc.InnerException is ServiceException)
            {
                postmessage = "Service Exception: " + exc.InnerException.Message;
                poststatus = QBOPostFeedback.eQBOPostStatus.Exception;
            }
            else
            {
                postmessage = exc.InnerException.Message;
                poststatus = QBOPostFeedback.eQBOPostStatus.Exception;
            }

            return;

        }

    }
}
