/*
 * Required wizard step that blocks navigation until the certificate download finishes. Load locks
 * Next and Back if the download has not yet run. It then hooks a completion action that marks the
 * step valid and unlocks both directions, and starts the sync. Save completes the step only once
 * it is valid.
 */
using System;

namespace WelviMex.Views.FirstRun.AppSetupPages
{
    public class DownloadCertificateStep : AppSetupStep
    {
        private bool isValid;

        public DownloadCertificateStep(string stepID, Type pageDisplayClass) : base(stepID, pageDisplayClass)
        {
            Required = true;
        }

        public override string Title => "Download Certificates";

        public override bool IsValid => isValid;

        public override void Load()
        {
            if(View is CertificateDownload cd)
            {
                // If the download already ran, navigation is left as it is and StartSync does
                // nothing, so isValid keeps its current value.
                if(!cd.HasRun)
                {
                    CanGoNext = false;
                    CanGoBack = false;
                }

                cd.CompleteAction = new Action(() =>
                {
                    isValid = true;
                    CanGoNext = true;
                    CanGoBack = true;
                });

                cd.StartSync();
            }
        }

        public override void Save()
        {
            if (isValid)
                CompleteStep();
        }
    }
}
