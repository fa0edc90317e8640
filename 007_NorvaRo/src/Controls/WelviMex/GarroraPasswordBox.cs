using System.Windows.Controls;

namespace WelviMex.Controls
{
    /// <summary>
    /// The password field of the login, change-password and re-enter-password windows: a
    /// PasswordBox (which can't be subclassed) whose Password the window reads.
    /// </summary>
    public class GarroraPasswordBox : UserControl
    {
        private readonly PasswordBox passwordBox = new PasswordBox();

        public GarroraPasswordBox()
        {
            Content = passwordBox;
            // Focus given to the control goes on to the box the user types into.
            GotFocus += (sender, e) => { if (e.OriginalSource == this) passwordBox.Focus(); };
        }

        public string Password
        {
            get { return passwordBox.Password; }
            set { passwordBox.Password = value; }
        }
    }
}
