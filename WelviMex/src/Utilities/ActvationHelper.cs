using System;
using Core.Licensing;
using Garrora;
using Garrora.CertificateBuilder.Core.Network;

namespace WelviMex.Utilities
{
    /// <summary>
    /// Takes on the product codes that the registration service issued when licences were added
    /// or removed.
    /// </summary>
    public static class ActvationHelper
    {
        /// <summary>
        /// Each new code is checked against the company name before it is kept: the office code
        /// goes to the config file and becomes the running activation, the field (tablet) code to
        /// the settings. True when at least one code was taken.
        /// </summary>
        public static bool ActivateProduct(GetLicencesResponse response)
        {
            if (response == null || response.Report != eGetLicenceReport.ReturnedNewLicences || response.NewLicenceCodes == null)
                return false;

            string companyName = string.IsNullOrEmpty(response.CompanyName) ? TContext.Current.ActivationInfo.CompanyName : response.CompanyName;
            bool activated = false;

            foreach (NewLicenceCode code in response.NewLicenceCodes)
            {
                Activation activation;
                try
                {
                    activation = new Activation(companyName, code.LicenceCode);
                }
                catch (Exceptions.ActivationException)
                {
                    continue;
                }

                if (code.Major == global::Core.eMajorFlavour.CertificationTablet)
                {
                    Settings.Certification.ELLATRA.TabletLicense = code.LicenceCode;
                    activated = true;
                }
                else if (code.Major == global::Core.eMajorFlavour.CertificationSoftware)
                {
                    if (Garrora.Utilities.ConfigFile.WriteProductToXMLConfigFile(new Garrora.Utilities.ConfigFile.XMLProduct { CompanyName = companyName, ProductCode = code.LicenceCode }))
                    {
                        Settings.Certification.ELLATRA.DesktopLicense = code.LicenceCode;
                        TContext.Current.ActivationInfo = activation;
                        activated = true;
                    }
                }
            }

            return activated;
        }
    }
}
