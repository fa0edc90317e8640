using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Controls
{
    /// <summary>
    /// A password box whose Password is a dependency property, so windows can read it like any
    /// other field and bind it; the typed text stays in the inner PasswordBox.
    /// </summary>
    public class GarroraPasswordBox : UserControl
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(GarroraPasswordBox),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordPropertyChanged));

        private readonly PasswordBox passwordBox = new PasswordBox();
        /// <summary>
        /// Set while the inner box's text is being copied to Password, so the change is not written
        /// back into the inner box.
        /// </summary>
        private bool updating;

        public GarroraPasswordBox()
        {
            passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
            Content = passwordBox;
        }

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            updating = true;
            Password = passwordBox.Password;
            updating = false;
        }

        private static void OnPasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (GarroraPasswordBox)d;
            if (!box.updating)
            {
                // A null Password is written to the inner box as an empty string.
                box.passwordBox.Password = (string)e.NewValue ?? string.Empty;
            }
        }

        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Focus that lands on this control itself is passed to the inner box so that typing
            // reaches it.
            if (e.NewFocus == this)
            {
                passwordBox.Focus();
            }
        }
    }
}
