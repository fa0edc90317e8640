using QBFC11Lib;

namespace Garrora.Accounting.Providers.QuickBooks
{
    public class QBQueryUtils
    {
        #region Class-Level Helper Methods

        /// <summary>
        /// Reads the first response of a set. Returns null when there is no set, no list, or a
        /// negative status code. Positive warning codes are still returned to the caller.
        /// </summary>
        public static IResponse GetSingleRs(IMsgSetResponse responseMsgSet)
        {
            // Exit if there's no message set to walk
            if (responseMsgSet == null)
            {
                return null;
            }

            // Get the response list, exit if there's no responses
            IResponseList responseList = responseMsgSet.ResponseList;
            if (responseList == null)
            {
                return null;
            }

            // Only one request message is sent, so only the first response message is read.
            int iCount = responseList.Count;

            // GetAt(0) assumes the list is non-empty.
            IResponse deletedResponse = responseList.GetAt(0);


            if (deletedResponse.StatusCode >= 0)
            {
                return deletedResponse;
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
