/*
 * Builds the gas setup wizard as five steps in a fixed order, each pairing a step ID string with
 * the page type that shows it, and counts the steps that take part in progress.
 */
using System;
using System.Linq;

namespace WelviMex.Views.FirstRun.AppSetupPages
{
    public class GasSetupModel : AppSetupModel
    {
        public override int PercentageComplete { get; }

        /// <summary>
        /// Counts only steps whose IncludeInPercentageCalculations is true, so it can be smaller
        /// than Steps.Count.
        /// </summary>
        public int TotalSteps { get { return Steps.Where(o => o.IncludeInPercentageCalculations == true).Count(); } }

        /// <summary>
        /// The Add order is the order the wizard walks, and each call to Init appends all five
        /// steps again.
        /// </summary>
        internal override void Init()
        {
            Steps.Add(new WelcomeStep("WELCOME_MESSAGE", typeof(WelcomeStepSetup)));
            Steps.Add(new OwnerCompanysetupStep("OWNER_STEP", typeof(OwnerCompanySetup)));

            Steps.Add(new GasSafeSetupStep("GAS_SAFE_STEP", typeof(GasSafeRegisteredSetup)));
            Steps.Add(new RegisterProductStep("REGISTRATION", typeof(RegisterProductStepControl)));
            Steps.Add(new DownloadCertificateStep("DOWNLOAD_CERT", typeof(CertificateDownload)));
        }
    }
}
