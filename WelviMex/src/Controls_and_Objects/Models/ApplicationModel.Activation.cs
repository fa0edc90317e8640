using System;
using System.Net;
using Garrora.CertificateBuilder.Core.Network;

namespace WelviMex.Controls_and_Objects.Models
{
    public partial class ApplicationModel
    {
        /// <summary>
        /// A field device with no product code asks the registration service for a demo key
        /// for this machine; no key is made here. When the service refuses, the empty key fails
        /// activation and start-up reports it.
        /// </summary>
        public string GenerateDeviceModeKey(string companyName)
        {
            try
            {
                DemoCodeRequest request = new DemoCodeRequest()
                {
                    CompanyName = companyName,
                    Major = Core.eMajorFlavour.CertMatePlus,
                    Minor = ApplicationMinorFlavour,
                    Licences = 1,
                    IP = string.Empty,
                    MachineName = Environment.MachineName
                };
                return RestHelper.GetInstance(false).GetDemoProductKey(request) ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
