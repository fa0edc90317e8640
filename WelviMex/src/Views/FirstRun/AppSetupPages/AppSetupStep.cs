using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace WelviMex.Views.FirstRun.AppSetupPages
{
    /// <summary>
    /// One step of the application setup wizard: the page it shows (made from the page type on
    /// first use), whether the wizard may move on or back, and the event that tells the wizard
    /// the step is saved and it may move on.
    /// </summary>
    public abstract class AppSetupStep : INotifyPropertyChanged
    {
        private readonly Type pageDisplayClass;
        private UserControl view;
        private bool canGoNext;
        private bool canGoBack;
        private bool isActive;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler OnStageComplete;

        protected AppSetupStep(string stepID, Type pageDisplayClass)
        {
            StepID = stepID;
            this.pageDisplayClass = pageDisplayClass;
        }

        public string StepID { get; private set; }

        public abstract string Title { get; }

        public abstract bool IsValid { get; }

        /// <summary>
        /// Whether the step must be done before setup is complete.
        /// </summary>
        public bool Required { get; protected set; } = true;

        public virtual bool IncludeInPercentageCalculations => true;

        /// <summary>
        /// The page of the step, made once from the page type given to the constructor.
        /// </summary>
        public UserControl View
        {
            get
            {
                if (view == null && pageDisplayClass != null)
                {
                    view = (UserControl)Activator.CreateInstance(pageDisplayClass);
                }
                return view;
            }
        }

        public bool CanGoNext
        {
            get { return canGoNext; }
            set { canGoNext = value; RaisePropertyChanged(nameof(CanGoNext)); }
        }

        public bool CanGoBack
        {
            get { return canGoBack; }
            set { canGoBack = value; RaisePropertyChanged(nameof(CanGoBack)); }
        }

        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; RaisePropertyChanged(nameof(IsActive)); }
        }

        public abstract void Load();

        public abstract void Save();

        /// <summary>
        /// The message shown when Next is pressed while the step is not valid; empty shows none.
        /// </summary>
        public virtual string GetInvalidMessage()
        {
            return string.Empty;
        }

        /// <summary>
        /// Tells the wizard that the step is saved. The handlers are removed once called, so each
        /// Next press moves the wizard on once.
        /// </summary>
        protected void CompleteStep()
        {
            EventHandler handler = OnStageComplete;
            OnStageComplete = null;
            handler?.Invoke(this, EventArgs.Empty);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
