/*
 * Carries a remote licence registration result: response code, product code, optional expiry
 * details and a message.
 */
using System;

namespace Garrora.Activations
{
    public class RemoteRegistrationResponse
    {
        public eRemoteLicenceResponseCode Response { get; set; }
        public string ProductCode { get; set; }
        public bool? Expired { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public string Message { get; set; }
    }
}
