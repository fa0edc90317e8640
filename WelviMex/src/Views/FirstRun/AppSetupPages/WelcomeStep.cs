/*
 * Welcome step of the wizard: always valid, left out of percentage calculations, allows Next but
 * not Back, and completes as soon as it is saved.
 */
using System;

namespace WelviMex.Views.FirstRun.AppSetupPages
{
    public class WelcomeStep : AppSetupStep
    {
        public WelcomeStep(string stepID, Type pageDisplayClass) : base(stepID, pageDisplayClass)
        {
        }

        public override string Title => "Welcome";

        public override bool IsValid => true;

        public override bool IncludeInPercentageCalculations => false;

        public override void Load()
        {
            CanGoNext = true;
            // Back is turned off for this step, so the user can only move forward from it.
            CanGoBack = false;
        }

        public override void Save()
        {
            CompleteStep();
        }
    }
}
