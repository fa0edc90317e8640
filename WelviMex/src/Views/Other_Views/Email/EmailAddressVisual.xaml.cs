/*
 * Shows one email address as a removable item: the address given to the constructor is kept and
 * displayed, and releasing the left button on the control's canvas raises OnEmailRemoveClicked
 * with this control and that address, so the owner knows which entry to remove.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace WelviMex.Views.Other_Views.Email
{
    public partial class EmailAddressVisual : System.Windows.Controls.UserControl
    {
        public EmailAddressVisual()
        {
            this.InitializeComponent();
        }

        public EmailAddressVisual(string emailAddress)
            : this()
        {
            this.EmailAddress = emailAddress;
            lbEmailAddress.Text = emailAddress;
        }

        #region Public Properties

        string EmailAddress { get; set; }

        #endregion

        #region Events

        public event OnEmailAddressRemovedClickedHandler OnEmailRemoveClicked;

        public delegate void OnEmailAddressRemovedClickedHandler(EmailAddressVisual sender, string emailAddress);

        #endregion

        #region User Input Methods
        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // When no handler is attached, the click does nothing.
            if (this.OnEmailRemoveClicked != null)
                this.OnEmailRemoveClicked(this, this.EmailAddress);
        }

        #endregion
    }
}
