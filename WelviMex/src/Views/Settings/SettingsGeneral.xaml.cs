/*
 * Edits the owner company record and the company logo, and shows an ELLATRA account number for
 * that minor flavour. LoadSettings reads a fresh company object, watches it for property changes
 * to set IsChanged, and loads the logo. SaveSettings updates the company and CancelSettings
 * cancels its edits. OwnerCompany is null until LoadSettings runs, so a load must come before Save
 * or Cancel.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WelviMex.Views.Settings.Controls;
using Garrora.Data;

namespace WelviMex.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsGeneral.xaml
    /// </summary>
    public partial class SettingsGeneral : UserControl, INotifyPropertyChanged, Controls_and_Objects.Interfaces.IDefaultSettings
    {
        private TCompany _OwnerCompany;
        public TCompany OwnerCompany
        {
            get { return _OwnerCompany; }
            set
            {
                _OwnerCompany = value;
                this.OnPropertyChanged("OwnerCompany");
            }
        }

        /// <summary>
        /// The logo control is built around the same manager that LoadSettings later loads from the
        /// database.
        /// </summary>
        private LogoManagerControl CompanyLogoManagerControl;

        private Controls_and_Objects.Services.CompanyLogoManager LogoManager;

        /// <summary>
        /// This property is read-only and reads through to the global setting on each access,
        /// without raising change notifications.
        /// </summary>
        public string ELLATRAAccountNumber
        {
            get { return Garrora.Settings.Certification.ELLATRA.AccountNumber; }

        }

        public bool IsChanged { get; set; }


        public SettingsGeneral()
        {
            InitializeComponent();
            this.DataContext = this;

            LogoManager = new Controls_and_Objects.Services.CompanyLogoManager();
            CompanyLogoManagerControl = new LogoManagerControl(LogoManager);

            this.pnlLogos.Children.Add(CompanyLogoManagerControl);
            // The account number is shown only for the ELLATRA minor flavour.
            pnlELLATRA_Info.Visibility = App.ApplicationContainer.ApplicationMinorFlavour == Core.eMinorFlavour.ELLATRA ? Visibility.Visible : Visibility.Collapsed;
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
            // A fresh company is read without a lock on every load. The OwnerCompany change is
            // raised once the handler is attached to the new instance.
            this._OwnerCompany = new Garrora.Data.TCompany(Garrora.Data.TOwnerCompany.GetID(), Garrora.Data.TBase.DefaultReadOption);
            this._OwnerCompany.UseINotifyPropertyChanged = true;
            // Each load attaches this handler to the new company instance only.
            this._OwnerCompany.PropertyChanged += new PropertyChangedEventHandler(OwnerCompany_PropertyChanged);
            this.OnPropertyChanged("OwnerCompany");
            LogoManager.LoadLogoFromDB();
            
        }

        void OwnerCompany_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the company marks the page as changed. SaveSettings does not
            // clear the flag; only CancelSettings does.
            if (!IsChanged) IsChanged = true;
        }

        public bool SaveSettings()
        {
            // Update is called whether or not IsChanged is set, and the result is always true.
            this.OwnerCompany.Update();
            return true; ;
        }

        public void CancelSettings()
        {
            this.OwnerCompany.Cancel();
            this.IsChanged = false;
        }
        #endregion
    }
}
