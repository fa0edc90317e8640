using System.Collections.Generic;
using System.ComponentModel;

namespace NorvaRo.Support
{
    /// <summary>
    /// How reminders are set up for a certificate type: the users a new reminder is assigned to
    /// by default. A change is announced, so the settings page knows it has something to save.
    /// </summary>
    public class ReminderSetup : INotifyPropertyChanged
    {
        private List<int> _DefaultUsers = new List<int>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// IDs of the users a new reminder is assigned to.
        /// </summary>
        public List<int> DefaultUsers
        {
            get { return _DefaultUsers; }
            set
            {
                _DefaultUsers = value ?? new List<int>();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultUsers)));
            }
        }
    }
}
