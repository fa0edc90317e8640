/*
 * Collects a new staff contact's first name, surname and, except for simple contacts, a password,
 * and gives live feedback on password strength. The window binds to an Addcontactwrapper that
 * writes names straight into the TContact passed in, so the caller sees the edits through its own
 * object. Typing a password recalculates its strength and raises change notifications for the
 * strength text and the pass/fail flag. OK only closes the dialog with a true result once the
 * required fields are filled. For simple contacts it closes without any checks.
 */
using System.ComponentModel;
using System.Windows;
using Garrora;
using Garrora.Data;
using WelviMex.Models;

namespace WelviMex.Views.StaffArea
{
    /// <summary>
    /// Interaction logic for AddStaffMemberWindow.xaml
    /// </summary>
    public partial class AddStaffMemberWindow
    {

        /// <summary>
        /// Bound as the DataContext; after the dialog returns true the caller can read Password
        /// from here, since the password lives only in the wrapper and not on the contact.
        /// </summary>
        public AddStaffMemberWindow.Addcontactwrapper ContactWrapper { get; private set; }

        /// <summary>
        /// Decides whether the password panel is shown and whether OK enforces the required fields.
        /// </summary>
        private CStaffListModel.eContactAddType AddType { get; set; }

        public AddStaffMemberWindow(TContact contact, CStaffListModel.eContactAddType addType)
        {
            InitializeComponent();
            AddType = addType;
            // Simple contacts have no login, so the password panel is hidden for them and every
            // other add type shows it.
            pnlPassword.Visibility = addType == CStaffListModel.eContactAddType.SimpleContact ? Visibility.Collapsed : Visibility.Visible;
            ContactWrapper = new AddStaffMemberWindow.Addcontactwrapper(contact);
            DataContext = ContactWrapper;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in a fixed order (password, first name, surname) and stop at the first
            // failure, so the user sees one warning at a time and the dialog stays open.
            if (AddType != CStaffListModel.eContactAddType.SimpleContact)
            {
                if (string.IsNullOrWhiteSpace(ContactWrapper.Password))
                {
                    MessageBox.Show("You must enter a password for the new user before adding to the system", "Password", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (string.IsNullOrWhiteSpace(ContactWrapper.FirstName))
                {
                    MessageBox.Show("You must enter a firstname for the new user before adding to the system", "Contact", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (string.IsNullOrWhiteSpace(ContactWrapper.Surname))
                {
                    MessageBox.Show("You must enter a surname for the new user before adding to the system", "Contact", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

            }

            // Setting DialogResult closes the modal window and makes ShowDialog return true to the
            // caller.
            DialogResult = true;
        }

        private void BtnCanvel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }


        /// <summary>
        /// Adapts a TContact for binding, adding an in-memory password and a computed strength that
        /// the contact itself does not hold.
        /// </summary>
        public class Addcontactwrapper: INotifyPropertyChanged
        {
            TContact contact;

            public Addcontactwrapper(TContact contact)
            {
                this.contact = contact;
            }

            public string FirstName
            {
                get { return contact.FirstName; }
                // Names are trimmed before storing, so " Ann " is saved as "Ann".
                set { contact.FirstName = value.Trim(); }
            }

            public string Surname
            {
                get { return contact.Surname; }
                set { contact.Surname = value.Trim(); }
            }

            string _Password;

            /// <summary>
            /// The password is not trimmed, and each assignment recalculates the strength at once.
            /// </summary>
            public string Password
            {
                get
                {
                    return _Password;
                }
                set
                {
                    _Password = value;
                    RefreshPasswordStrength();
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// The last computed strength; its setter raises the change notification for
            /// PasswordStrength.
            /// </summary>
            TPasswordPolicy.ePasswordStrength _PasswordStrength;

            public TPasswordPolicy.ePasswordStrength PasswordStrength
            {
                get { return _PasswordStrength; }
                set
                {
                    _PasswordStrength = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PasswordStrength"));
                }
            }

            /// <summary>
            /// An empty or null password is given Unknowable rather than passed to the policy
            /// check. The two extra notifications exist because PasswordStrengthText and
            /// PasswordStrengthOk are computed properties with no setters, so bound controls would
            /// not update without them.
            /// </summary>
            void RefreshPasswordStrength()
            {
                if (!string.IsNullOrEmpty(_Password))
                {
                    PasswordStrength = TPasswordPolicy.PasswordStrength(_Password);
                }
                else
                {
                    PasswordStrength = TPasswordPolicy.ePasswordStrength.Unknowable;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PasswordStrengthText"));

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PasswordStrengthOk"));
            }

            /// <summary>
            /// Caches the minimum strength from settings. While it still equals Unknowable it is
            /// reloaded on the next read, so the settings lookup happens on first use rather than
            /// at construction.
            /// </summary>
            TPasswordPolicy.ePasswordStrength _PWStrength;
            public bool PasswordStrengthOk
            {
                get
                {
                    if (this._PWStrength == TPasswordPolicy.ePasswordStrength.Unknowable)
                    {
                        this._PWStrength = Garrora.Settings.Users.MinimumPasswordStrength;
                    }
                    // Relies on the enum's declared order. A strength counts as acceptable when it
                    // sits at or after the configured minimum.
                    return PasswordStrength >= this._PWStrength;
                }
            }

            public string PasswordStrengthText
            {
                get
                {
                    if (this._PWStrength == TPasswordPolicy.ePasswordStrength.Unknowable)
                    {
                        this._PWStrength = Garrora.Settings.Users.MinimumPasswordStrength;
                    }
                    // Produces text like "Password Strength : X, Minimum strength : Y", using the
                    // enum names as they stand.
                    return $"Password Strength : {PasswordStrength}, Minimum strength : {this._PWStrength}";
                }
            }
        }
    }
}
