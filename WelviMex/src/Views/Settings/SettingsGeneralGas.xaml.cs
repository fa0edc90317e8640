/*
 * Edits gas-related registration details and manages two logos, one for Gas Safe and one for the
 * company, placed in pnlLogos. GasSafeRegistered writes straight to a global setting.
 * GasSafeNumber and OftecNumber write through the owner company object created in the constructor
 * and call Update on every set, so their edits are stored at once. SaveSettings and CancelSettings
 * therefore do nothing and return immediately. Checking the Gas Safe box shows that logo control
 * and, when either qualification pointer is still -1, creates the qualification records.
 */
using WelviMex.Controls_and_Objects.Services;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using WelviMex;
using WelviMex.Views.Settings.Controls;
using System.ComponentModel;

namespace WelviMex.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsGeneralGas.xaml
    /// </summary>
    public partial class SettingsGeneralGas : UserControl, INotifyPropertyChanged, Controls_and_Objects.Interfaces.IDefaultSettings
    {
        #region "PRIVATE UI FIELDS"

        /// <summary>
        /// Both logo controls are created in code around their managers, which LoadSettings fills
        /// from the database.
        /// </summary>
        private LogoManagerControl GasSafeLogoManagerControl;          //Created In Code and added to ui elements collection using var declared here 
        private LogoManagerControl CompanyLogoManagerControl;
        private GasSafeLogoManager LogoManager;
        private CompanyLogoManager CompanyLogo;
        /// <summary>
        /// A single owner company object is created in the constructor and read by the number
        /// properties.
        /// </summary>
        private Garrora.Data.TOwnerCompany ownerCompany;
        #endregion
        #region "PUBLIC UI PROPERTIES"

        /// <summary>
        /// This property raises no PropertyChanged, so other bindings to it do not refresh when it
        /// is set.
        /// </summary>
        public bool GasSafeRegistered
        {
            get { return Garrora.Settings.Certification.Common.IsGasSafeRegistered; }
            set { Garrora.Settings.Certification.Common.IsGasSafeRegistered = value; }
        }
        private Garrora.Data.TQualificationItem GetQualificationItem(int id)
        {
            return ownerCompany.GasSafeRegisterQualificationNumber;
        }

        /// <summary>
        /// The getter returns the item's TrainingReference, or an empty string when no item exists.
        /// </summary>
        public string GasSafeNumber
        {
            get 
            {
                Garrora.Data.TQualificationItem item = GetQualificationItem(Garrora.Settings.Certification.Common.GasSafeQualificationIDPointer);

                if (item != null)
                {
                    return item.TrainingReference;
                }
                return "";
            }
            set 
            {
                // With locking turned off, the setter writes the new reference and stores it at
                // once with Update. When no item exists, the value is dropped.
                var item = GetQualificationItem(Garrora.Settings.Certification.Common.GasSafeQualificationIDPointer);
                if (item != null)
                {
                    item.UseLockingForThisObject = false;
                    item.TrainingReference = value;
                    item.Update();
                }
            }
        }


        public string OftecNumber
        {
            get
            {
                return ownerCompany.OftecRegistration;
            }
            // Assigns the registration and immediately calls Update on the company's Oftec
            // qualification item, so nothing waits for SaveSettings.
            set
            {
                ownerCompany.OftecRegistration = value;
                ownerCompany.OftecRegisterQualificationNumber.Update();
            }
        }

        #endregion

        #region "INTERFACE PROPERTIES"
        public bool IsChanged { get; set; }
        #endregion

        #region "CTORS"

        public SettingsGeneralGas()
        {
            InitializeComponent();
            this.DataContext = this;
            LogoManager = new GasSafeLogoManager();
            GasSafeLogoManagerControl = new LogoManagerControl(LogoManager);
            CompanyLogo = new CompanyLogoManager();
            CompanyLogoManagerControl = new LogoManagerControl(CompanyLogo);

            ownerCompany = new Garrora.Data.TOwnerCompany();
           
            pnlLogos.Children.Add(GasSafeLogoManagerControl);
            pnlLogos.Children.Add(CompanyLogoManagerControl);

          


        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        }


        #region "INTERFACE METHODS"
        /// <summary>
        /// Only the two logos are loaded here. The number properties read from the owner company
        /// whenever they are accessed.
        /// </summary>
        public void LoadSettings()
        {
            LogoManager.LoadLogoFromDB();
            CompanyLogo.LoadLogoFromDB();

            


        }

        public bool SaveSettings()
        {
            // Always succeeds without writing anything, because the properties store their changes
            // when they are set.
            return true; ;
        }

        public void CancelSettings()
        {
        }
        #endregion

        #region "UI EVENTS"

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GasSafeLogoManagerControl.Visibility = Visibility.Visible;

            //Determine if we need to create our Qualificationn Numbers here
            if (Garrora.Settings.Certification.Common.GasSafeQualificationIDPointer_Parent == -1 || Garrora.Settings.Certification.Common.GasSafeQualificationIDPointer==-1)
            {
                GAS_FirsTtimeRun polishQualification = new GAS_FirsTtimeRun();
                polishQualification.CreateQualifications();
            }

        }

        private void CheckBox_UnChecked(object sender, RoutedEventArgs e)
        {
            // Unchecking only hides the control. Qualification records that were already created
            // are left in place.
            GasSafeLogoManagerControl.Visibility = Visibility.Collapsed;
            
        }
        #endregion
    }
}
