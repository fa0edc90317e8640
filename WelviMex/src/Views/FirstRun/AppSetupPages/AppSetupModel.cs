/*
 * Keeps an ordered list of setup steps and a cursor into it, which subclasses fill in Init and
 * report progress on. MoveNext advances the cursor until the last step and then raises
 * OnSetupComplete instead, while MovePrevious stops at the first step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelviMex.Views.FirstRun.AppSetupPages
{
    public abstract class AppSetupModel
    {

        public abstract int PercentageComplete { get; }

        internal abstract void Init();

        internal int CurrentStepIndex { get; set; }

        public AppSetupStep Current
        {
            get
            {
                if (CurrentStepIndex >= 0 && CurrentStepIndex < Steps.Count)
                {
                    return Steps[CurrentStepIndex];
                }

                return null;
            }
        }

        public void MoveNext()
        {
            // With an empty list, Steps.Count - 1 is -1, so the first MoveNext raises
            // OnSetupComplete straight away.
            if (CurrentStepIndex < Steps.Count - 1)
            {
                CurrentStepIndex++;
            }
            else
            {
                OnSetupComplete?.Invoke();
            }
        }

        public void MovePrevious()
        {
            if (CurrentStepIndex > 0)
            {
                CurrentStepIndex--;
            }
        }

        public List<AppSetupStep> Steps { get; set; } = new List<AppSetupStep>();

        public event OnSetupCompleteHandler OnSetupComplete;
        public delegate void OnSetupCompleteHandler();

    }
}
