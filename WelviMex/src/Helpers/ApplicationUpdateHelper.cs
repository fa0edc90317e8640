using Garrora.CertificateBuilder.Core.Network;
using WelviMex.Models;
using System.Linq;

namespace WelviMex.Helpers
{
    /// <summary>
    /// Features missing from the response leave local settings unchanged. niceicqoil is applied
    /// every time it appears. The sync toggle only acts when the remote and local values differ,
    /// and only in a certificate-only, single-product install.
    /// </summary>
    public class ApplicationUpdateHelper
    {
        /// <summary>
        /// Processes the featureset returned from a remote licensing request
        /// </summary>
        /// <param name="updateResponse"></param>
        public static void ProcessApplicationUpdateFeatureset(UpdateApplicationResponse updateResponse)
        {
            // Check if we have a featureset payload
            if (updateResponse != null && updateResponse.RemoteFeatureSet != null)
            {
                // Loop throgh each feature in our payload
                foreach (FeatureItem feature in updateResponse.RemoteFeatureSet)
                {
                    // Process our Skynet Certificates V4 feature toggles
                    if (feature.Feature == GalbeZoCustomerCertificateUpdate.eFeature.skynetcertificatesV4)
                    {
                        // Allow only if has just certificates (no cert repairs or cloudnumber (if that was ever released :) )
                        if (App.ApplicationContainer.ApplicationMinorFlavour == Core.eMinorFlavour.Certificate
                            && Garrora.RunInfo.HowManyProductsHaveTouchedMe() == 1)
                        {
                            // If the flag is enabled remotely, but it's not on locally, then turn it on
                            if (feature.Enabled == true && Garrora.Settings.Skynet.Certificates.SyncV4 == false)
                            {
                                // Runs the same shell command a user would type, with its output
                                // written to the audit log. It only fires on a mismatch, so a
                                // repeated response changes nothing.
                                Models.Shell.ShellProcess_Body.SkynetSyncV4(new Models.Shell.ShellCommand() { CommandString = "syncv4 on" }, WriteFeatureLog);
                            }
                            // If the flag is disabled remotely, but it's on locally, then turn it off
                            else if (feature.Enabled == false && Garrora.Settings.Skynet.Certificates.SyncV4 == true)
                            {
                                // Mirror of the enable case, turning sync off only when it is
                                // currently on locally.
                                Models.Shell.ShellProcess_Body.SkynetSyncV4(new Models.Shell.ShellCommand() { CommandString = "syncv4 off" }, WriteFeatureLog);
                            }
                        }
                    }
                    // Process our Ellatra qoiling certificates number feature
                    else if (feature.Feature == GalbeZoCustomerCertificateUpdate.eFeature.niceicqoil)
                    {
                        // Set our Certification QS mode from the feature
                        Garrora.Settings.Certification.ELLATRA.CloudNumberingSetupFromFeature = feature.Enabled;
                        // Determine how to redraw the quick start button on the UI
                        App.ApplicationContainer.MainWindowRefGetter().SetQSModeVisibility(Garrora.Settings.Certification.ELLATRA.CloudNumberingSetupFromFeature);
                    }
                }
            }
        }

        /// <summary>
        /// Severity is not recorded. Every message becomes a General audit entry prefixed "REMOTE
        /// FEATURE: ".
        /// </summary>
        private static void WriteFeatureLog(string message, Models.Shell.eShellLogSeverity level)
        {
            Garrora.Data.TAudit.Write(Garrora.TConst.AuditType.General, string.Format("REMOTE FEATURE: {0}", message));
        }
    }
}
