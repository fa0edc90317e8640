using System;
using Garrora.Soap.SMS;

namespace Garrora.Messaging
{
    /// <summary>
    /// One text message sent through the SMS gateway's SOAP service with the sender's own
    /// gateway account.
    /// </summary>
    public class SMS
    {
        public string FromNumber = "";
        public string ToNumber = "";
        public string Message = "";
        /// <summary>
        /// The account's credits after the last send; -1 until the gateway has answered.
        /// </summary>
        public int CustomerCreditsLeft = -1;
        public string ErrorMessage = "";

        public bool Send(string userName, string password)
        {
            try
            {
                TSOAPSMSMessage message = new TSOAPSMSMessage
                {
                    fromNumber = FromNumber,
                    toNumber = ToNumber,
                    messageBody = Message
                };
                TSOAPUser user = new TSOAPUser { username = userName, password = password };
                using (TSMSSOAPService service = new TSMSSOAPService())
                {
                    TSOAPResults result = service.sendSMS(message, user);
                    CustomerCreditsLeft = result.customerCreditsLeft;
                    ErrorMessage = result.errorMessage ?? "";
                    return result.errorCode == 0 && string.IsNullOrEmpty(result.errorMessage);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The account's credits as the gateway counts them; -1 when the gateway could not be
        /// asked (ErrorMessage says why).
        /// </summary>
        public int RemainingSMSCredits(string userName, string password)
        {
            try
            {
                TSOAPUser user = new TSOAPUser { username = userName, password = password };
                using (TSMSSOAPService service = new TSMSSOAPService())
                {
                    return service.checkSMS(user);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return -1;
            }
        }
    }
}
