/*
 * Wizard step for Gas Safe details that is always valid. Load initialises the view when it is a
 * GasSafeRegisteredSetup and enables both directions, and Save completes the step straight away.
 */
using WelviMex.Models;
using System;

namespace WelviMex.Views.FirstRun.AppSetupPages
{
    public class GasSafeSetupStep : AppSetupStep
    {
        public GasSafeSetupStep(string stepID, Type pageDisplayClass) : base(stepID, pageDisplayClass)
        {
        }

        public override string Title => "Gas Safe Details";

        public override bool IsValid => true;

        public override void Load()
        {
            if (View is GasSafeRegisteredSetup gasSafeReg)
            {
                gasSafeReg.Init();
            }

            CanGoNext = true;
            CanGoBack = true;
        }

        public override void Save()
        {
            CompleteStep();
        }
    }
}
