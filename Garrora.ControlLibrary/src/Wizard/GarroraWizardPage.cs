using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace Garrora.ControlLibrary.Wizard
{
    /// <summary>
    /// One step of a GarroraWizard. The page says which of the wizard's buttons it shows
    /// (Show...) and which are enabled (Can...); the wizard follows changes at once.
    /// </summary>
    public class GarroraWizardPage : UserControl, INotifyPropertyChanged
    {
        private string title;
        private bool showBack, showNext, showCancel, showFinish, showClose;
        private bool canBack, canNext, canCancel, canFinish, canClose;
        private bool isComplete;

        public GarroraWizardPage(string title)
        {
            this.title = title;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Set(ref bool field, bool value, string propertyName)
        {
            if (field != value)
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        public string Title
        {
            get { return title; }
            set { title = value; OnPropertyChanged("Title"); }
        }

        public bool ShowBack { get { return showBack; } set { Set(ref showBack, value, "ShowBack"); } }
        public bool ShowNext { get { return showNext; } set { Set(ref showNext, value, "ShowNext"); } }
        public bool ShowCancel { get { return showCancel; } set { Set(ref showCancel, value, "ShowCancel"); } }
        public bool ShowFinish { get { return showFinish; } set { Set(ref showFinish, value, "ShowFinish"); } }
        public bool ShowClose { get { return showClose; } set { Set(ref showClose, value, "ShowClose"); } }

        public bool CanBack { get { return canBack; } set { Set(ref canBack, value, "CanBack"); } }
        public bool CanNext { get { return canNext; } set { Set(ref canNext, value, "CanNext"); } }
        public bool CanCancel { get { return canCancel; } set { Set(ref canCancel, value, "CanCancel"); } }
        public bool CanFinish { get { return canFinish; } set { Set(ref canFinish, value, "CanFinish"); } }
        public bool CanClose { get { return canClose; } set { Set(ref canClose, value, "CanClose"); } }

        /// <summary>
        /// Set by the page's LeavePageAction when the page may be left; a page without a
        /// LeavePageAction can always be left.
        /// </summary>
        public bool IsComplete { get { return isComplete; } set { Set(ref isComplete, value, "IsComplete"); } }

        /// <summary>
        /// Tells the window hosting the wizard to close when Cancel is used on this page.
        /// </summary>
        public bool CloseWizardOnCancel { get; set; }

        /// <summary>
        /// Run by the wizard when Cancel is used on this page, before WizardCancelled is raised.
        /// </summary>
        public Action WizardPageCancelAction { get; set; }

        /// <summary>
        /// Run by the wizard when Next is used on this page, before the next page is shown.
        /// </summary>
        public Action LeavePageAction { get; set; }

        /// <summary>
        /// Called by the wizard each time the page is shown; canGoBack is false on the first page.
        /// </summary>
        public virtual void Activate(bool canGoBack)
        {
            IsComplete = false;

            if (!canGoBack)
            {
                CanBack = false;
            }
        }
    }
}
