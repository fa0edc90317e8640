/*
 * Abstract base for a schema issue tied to a named connection, holding its messages, a
 * fix-selection flag and fields for the fix outcome. Subclasses supply fixability and messages and
 * may override RunAction. SelectedForFix reports its changes to listeners through PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace Garrora.Data.SchemaManagement
{
    public abstract class SchemaIssueBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for SelectedForFix; it stays false when the issue is not fixable.
        /// </summary>
        private bool selectedForFix;

        /// <summary>
        /// Whether or not this is an issue that can be fixed
        /// </summary>
        public abstract bool IsFixable { get; }

        public abstract string BadDatabaseActionTypeString { get; }

        /// <summary>
        /// A detailed error message
        /// </summary>
        public abstract string Message { get; }
        /// <summary>
        /// A User friendly error message
        /// </summary>
        public abstract string UserFriendlyMessage { get; }

        public bool FixStarted { get; set; }
        public bool FixWasSuccess { get; set; }
        public virtual bool Overridden => false;
        public string FixErrorMessage { get; set; }
        public Exception FixException { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        public bool SelectedForFix
        {
            get { return selectedForFix; }
            set
            {
                // Sets on an unfixable issue are dropped silently and raise no notification.
                if (IsFixable)
                {
                    selectedForFix = value;
                    // Raised on every accepted set, even when the value is unchanged.
                    RaisePropertyChanged("SelectedForFix");
                }
            }
        }

        public string Connection { get; protected set; }

        public SchemaIssueBase(string connectionName)
        {
            Connection = connectionName;
        }

        /// <summary>
        /// Does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void RunAction()
        {
        }

        protected void RaisePropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
