/*
 * Shows a TAddress through its own markup, with DataContext set to itself. Address,
 * ShowMakePrivateCheckBox, Hideprivateaddress and IsReadOnly raise PropertyChanged when they are
 * set. For an owner-company staff address, Init reads the current user's cached effective
 * privileges. From them it decides whether the private-address checkbox is enabled, whether a
 * private address is hidden and whether the control becomes read-only. For any other address the
 * checkbox is collapsed.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Garrora;
using Garrora.Data;
using System.Runtime.CompilerServices;

namespace WelviMex.Views.Address_Book
{
    public partial class AddressDetailsControl : UserControl ,INotifyPropertyChanged
    {
        #region Fields
        private TAddress _Address = null;
		
        /// <summary>
        /// Read only in Init for owner-company staff; when false, Init leaves the checkbox's
        /// visibility untouched.
        /// </summary>
        private bool _ShowMakePrivateCheckBox = true;
        private bool hideprivateaddress = false;

        private bool _IsReadOnly = false;
        /// <summary>
        /// Set only in the owner-company branch of Init and read at the end of Init to switch on
        /// IsReadOnly.
        /// </summary>
        private bool disableEdit = false;
        #endregion

        #region Fiels = Properties
        public TAddress Address
		{
            get { return _Address; }
            set { _Address = value; OnPropertyChanged("Address"); }
        }

        public bool ShowMakePrivateCheckBox
		{
            get { return _ShowMakePrivateCheckBox; }
            set { _ShowMakePrivateCheckBox = value; OnPropertyChanged("ShowMakePrivateCheckBox"); }
        }
        public bool Hideprivateaddress
        {
            get { return hideprivateaddress; }
            set { hideprivateaddress = value; OnPropertyChanged("Hideprivateaddress"); }
        }
        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            set { _IsReadOnly = value; OnPropertyChanged("IsReadOnly"); }
        }
        #endregion

        #region
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the caller's name when the argument is omitted; the setters
        /// here pass their names explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Constructor

        public AddressDetailsControl()
        {
            // Set before InitializeComponent so the bindings in the markup resolve against this
            // instance.
            this.DataContext = this;
            
            this.InitializeComponent();
        }

        #endregion
        #region Init
        public void Init(bool IsOwnerCompanyContact, TAddress address)
		{
            // Clearing and restoring DataContext forces the bindings to re-read, even when the
            // same address is passed again.
            DataContext = null;
            this.Address = address;
            DataContext = this;

            if (IsOwnerCompanyContact == true) // Own Staff
            {
                TContact.CheckPrivateDataCache();
                if (ShowMakePrivateCheckBox == true)
                {
                    chkPrivateStaffAddress.Visibility = Visibility.Visible;
                }

                

                // Both checks look the privilege name up as a key in the current user's cached
                // effective privileges.
                bool hasSensitivePrivEdit = TContext.Current.ConnectionSpecificData.XObjectCache_UserSpecific["TPrivilege_EffectivePrivsThisUser"].Cache.ContainsKey(TConst.ePriv.Edit_Company_SensitiveInformation.ToString());

                bool hasPrivSensitiveDetailAccess = TContext.Current.ConnectionSpecificData.XObjectCache_UserSpecific["TPrivilege_EffectivePrivsThisUser"].Cache.ContainsKey(TConst.ePriv.EmployeeSensitivePrivileges.ToString());

                chkPrivateStaffAddress.IsEnabled = hasPrivSensitiveDetailAccess;
                
                bool PrivateStaffAddress = (this.Address == null ? false : this.Address.PrivateStaffAddress);

                // A private address with neither privilege gives true; holding either privilege,
                // or a non-private or null address, gives false.
                Hideprivateaddress = !(hasSensitivePrivEdit || hasPrivSensitiveDetailAccess) && PrivateStaffAddress;

                // Without the employee sensitive privilege the checkbox is disabled, and the
                // control later becomes read-only.
                disableEdit = !hasPrivSensitiveDetailAccess;
            }
            else
            {
                chkPrivateStaffAddress.Visibility = Visibility.Collapsed;
            }

            if (disableEdit)
			{
                // IsReadOnly is only ever set to true here, never back to false.
                IsReadOnly = true;
            }
        }
        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
			 // Calls Lock on the bound address when the button is clicked.
			 Address.Lock();
        }
    }
}
