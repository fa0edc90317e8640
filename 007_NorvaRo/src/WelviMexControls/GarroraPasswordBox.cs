using System.Windows.Controls;

namespace WelviMex.Controls
{
    /// <summary>
    /// A password entry box whose Password can be read and set.
    /// </summary>
    public class GarroraPasswordBox : UserControl
    {
        private readonly PasswordBox passwordBox = new PasswordBox();

        public GarroraPasswordBox()
        {
            Content = passwordBox;
        }

        public string Password
        {
            get { return passwordBox.Password; }
            set { passwordBox.Password = value; }
        }
    }
}
