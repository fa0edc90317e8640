/*
 * Shows the company's registration numbers and hands loading and saving to a
 * GarroraCertOwnerCompanyQualificationContainer. The control is its own DataContext, so the view
 * binds to RegItems, which reads the container's Items.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace WelviMex.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsRegistrationNumbers.xaml
    /// </summary>
    public partial class SettingsRegistrationNumbers : System.Windows.Controls.UserControl, INotifyPropertyChanged, Controls_and_Objects.Interfaces.IDefaultSettings
    {
        #region Members

        private Controls_and_Objects.Models.GarroraCertOwnerCompanyQualificationContainer Registrations { get; set; }        

        #endregion

        #region Properties
        public bool IsChanged { get; set; }
        public List<Controls_and_Objects.Models.QualificationContainerItem> RegItems
        {
            get
            {
                // With no container, returns a new empty list on every read, so anything added to
                // that list is not kept.
                if (Registrations != null) { return Registrations.Items; }
                return new List<Controls_and_Objects.Models.QualificationContainerItem>();
            }
        }
        #endregion
        #region Constructor

        public SettingsRegistrationNumbers()
        {
            InitializeComponent();
            Registrations = new Controls_and_Objects.Models.GarroraCertOwnerCompanyQualificationContainer();
            // Binding to the control itself exposes RegItems to the XAML. The container is created
            // on the line above, so RegItems does not use its empty fallback here.
            this.DataContext = this;
        }


        #endregion

        #region "Event Handlers"

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public void LoadSettings()
        {
            Registrations.Load();
        }

        public bool SaveSettings()
        {
            // Returns true whenever Save returns, and an exception from Save passes up to the
            // caller.
            Registrations.Save();
            return true;
        }

        public void CancelSettings()
        {
        }

        #endregion

    }

}
