/*
 * Wizard step for product registration that is always valid. It lets the user move either way and
 * completes as soon as it is saved, whatever the registration outcome.
 */
using System;

namespace WelviMex.Views.FirstRun.AppSetupPages
{
    public class RegisterProductStep : AppSetupStep
    {
        public RegisterProductStep(string stepID, Type pageDisplayClass) : base(stepID, pageDisplayClass)
        {
           
        }

        public override string Title => "Register Product"; 

        public override bool IsValid => true;

        public override void Load()
        {
            CanGoNext = true;
            CanGoBack = true;
        }

        public override void Save()
        {
            CompleteStep();
        }
    }
}
