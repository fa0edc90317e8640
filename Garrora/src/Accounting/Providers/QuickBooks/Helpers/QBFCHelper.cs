/*
 * Shared QBFC helpers that read optional values with a fallback to the type's default, and that
 * reset a message set before a new request is built.
 */
#region namespaces

using QBFC11Lib;

#endregion

namespace Garrora.Accounting.Providers.QuickBooks.Helpers
{
    public class QBFCHelper
    {
        public static T GetValue<T>(dynamic qbObject)
        {
            // A null object, or any failure in GetValue or the cast, returns default(T), such as
            // null for string or 0 for double.
            T value = default(T);
            if (qbObject != null)
            {
                try
                {
                    value = (T)qbObject.GetValue();
                }
                catch
                {
                    //hopefully the cast will work
                }
            }

            return value;
        }

        public static void ClearExistingRequests(IMsgSetRequest requestMsgSet)
        {
            //Clear any existing build requests
            requestMsgSet.ClearRequests();

            // roeContinue tells QuickBooks to keep processing later requests in the set after one
            // fails.
            requestMsgSet.Attributes.OnError = ENRqOnError.roeContinue;
        }
    }
}
