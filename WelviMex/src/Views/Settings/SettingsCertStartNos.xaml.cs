/*
 * Presents an editing page for certificate start numbers that binds to itself and holds no
 * settings state. Loading and cancelling do nothing, and saving changes nothing and reports
 * success.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Garrora;
using Garrora.Data;

namespace WelviMex.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsCertStartNos.xaml
    /// </summary>
    public partial class SettingsCertStartNos : UserControl, System.ComponentModel.INotifyPropertyChanged, Controls_and_Objects.Interfaces.IDefaultSettings

    {
        /// <summary>
        /// Nothing in this class sets this flag, so it stays false unless a caller sets it.
        /// </summary>
        public bool IsChanged { get; set; }
       
        public SettingsCertStartNos()
        {
            InitializeComponent();
            // Bindings declared in the XAML resolve against this control's own properties.
            this.DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        }


        
        #region "INTERFACE METHODS"

        public void LoadSettings()
        {
            
        }

        public bool SaveSettings()
        {
            // The result is always true, so callers treat saving this page as successful.
            return true;
        }

        public void CancelSettings()
        {
            
        }
        #endregion

    }
}
