/*
 * Defines the optional wizard step for certificate numbering. Load lets the user move either way.
 * With a registered product, Save hands off to the CertNumberingSetup view and completes the step
 * only when that save reports success. Without registration, Save shows an information message and
 * completes the step at once, so the wizard can still go on.
 */
using System;
using System.Windows;

namespace WelviMex.Views.FirstRun.AppSetupPages
{
    public class CertNumberingStep : AppSetupStep
    {
        public CertNumberingStep(string stepID, Type pageDisplayClass) : base(stepID, pageDisplayClass)
        {
            Required = false;
        }

        /// <summary>
        /// Nothing here changes this field, so IsValid reports true.
        /// </summary>
        bool isValid = true;

        public override string Title => "Cert Numbers";

        public override bool IsValid => isValid;

        public override void Load()
        {
           
            CanGoNext = true;
            CanGoBack = true;
        }

        public override void Save()
        {
            if (Controls_and_Objects.Models.ActivationModel.GetRegistrationStatus() == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eRegistrationStatus.Registered)
            {
                // If the view is not a CertNumberingSetup, Save does nothing and the step stays
                // incomplete.
                if(View is CertNumberingSetup setup)
                {
                    setup.Save(new Action<bool>(b =>
                    {
                        // A failed save leaves the step incomplete, so the user stays on this
                        // step.
                        if (b)
                        { 
                            CompleteStep();
                        }
                    }));
                }
            }
            else
            {
                MessageBox.Show("Please note you must be registered to setup certificate start numbers.\r\n\r\n To register please go back and enter your registration details or contact Garrora to obtain your product information.", "Registration", MessageBoxButton.OK, MessageBoxImage.Information);
                CompleteStep();
            }
        }
    }
}
