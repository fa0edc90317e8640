using System;
using System.ComponentModel;
using RestSharp;

namespace Garrora.CertificateBuilder.Core.Network
{
    /// <summary>
    /// The vendor service's requests from the registration, update and feedback windows: a demo
    /// key, a request for the registration details by e-mail, the update check, and beta
    /// feedback.
    /// </summary>
    public partial class RestHelper
    {
        public class RequestAccepted
        {
            public bool Success { get; set; }
        }

        /// <summary>
        /// Asks the service to e-mail the customer's registration details; true when it took the
        /// request.
        /// </summary>
        public bool RequestRegistrationDetails(RegistrationRequestDetailModel details)
        {
            return PostAccepted("registration/requestdetails", details);
        }

        /// <summary>
        /// Sends beta feedback; true when the service took it.
        /// </summary>
        public bool PostBetaFeeedback(BetaFeedbackModel feedback)
        {
            return PostAccepted("support/betafeedback", feedback);
        }

        /// <summary>
        /// Asks the service whether an update is out for the product code; the reply's feature
        /// set is handed to processFeatureSet (also when there is no reply) before it is returned.
        /// </summary>
        public UpdateApplicationResponse CheckForUpdates(string productCode, Action<UpdateApplicationResponse> processFeatureSet)
        {
            RestRequest request = new RestRequest("updates/check", Method.POST);
            request.JsonSerializer = new RestSerialisation();
            request.AddJsonBody(new UpdatesStatusRequest { ProductCode = productCode, RequestID = Guid.NewGuid().ToString() });

            UpdateApplicationResponse response = Execute<UpdateApplicationResponse>(request);
            processFeatureSet?.Invoke(response);
            return response;
        }

        private bool PostAccepted(string resource, object body)
        {
            RestRequest request = new RestRequest(resource, Method.POST);
            request.JsonSerializer = new RestSerialisation();
            request.AddJsonBody(body);

            RequestAccepted reply = Execute<RequestAccepted>(request);
            return reply != null && reply.Success;
        }
    }


    /// <summary>
    /// The customer whose registration details are asked for.
    /// </summary>
    public class RegistrationRequestDetailModel
    {
        public string CompanyName { get; set; }
        public string ELLATRANumber { get; set; }
        public string EmailAddress { get; set; }
        public string AddressLineOne { get; set; }
        public string AddressPostcode { get; set; }
        public string ContactName { get; set; }
    }

    /// <summary>
    /// A beta feedback report; the feedback window binds to it and clears the summary and
    /// description once it is sent.
    /// </summary>
    public class BetaFeedbackModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _Summary;
        private string _Description;
        private string _Email;

        public string SoftwareVersion { get; set; }
        public string ProductCode { get; set; }

        public string Summary
        {
            get { return _Summary; }
            set { _Summary = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Summary))); }
        }

        public string Description
        {
            get { return _Description; }
            set { _Description = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Description))); }
        }

        public string Email
        {
            get { return _Email; }
            set { _Email = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Email))); }
        }
    }
}
