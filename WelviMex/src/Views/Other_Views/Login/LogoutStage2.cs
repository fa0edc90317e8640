/*
 * Builds the second log-out dialog in code, with no XAML. The window has a fixed width, is centred
 * on its owner, and the caller reads ShowDialog's result to decide whether to log out.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.Other_Views.Login
{
    /// <summary>
    /// The second step of logging out of field mode: the user confirms the log out.
    /// DialogResult is true when the user goes on.
    /// </summary>
    public class LogoutStage2 : Window
    {
        public LogoutStage2()
        {
            Title = "Confirm Log Out";
            Width = 420;
            // Only Width is fixed, so the height follows the wrapped text.
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;

            // IsDefault makes Enter press Log Out.
            Button btnContinue = new Button { Content = "Log Out", Width = 90, Margin = new Thickness(0, 0, 8, 0), IsDefault = true };
            // Setting DialogResult closes the window and makes ShowDialog return true; only this
            // button sets it.
            btnContinue.Click += (s, e) => DialogResult = true;
            // IsCancel makes Esc or this button close the window with DialogResult false, so
            // ShowDialog returns false.
            Button btnCancel = new Button { Content = "Cancel", Width = 90, IsCancel = true };

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(btnContinue);
            buttons.Children.Add(btnCancel);

            StackPanel root = new StackPanel { Margin = new Thickness(16) };
            root.Children.Add(new TextBlock { Text = "Are you sure you want to log out? Certificates that have not been synced will not be available to the next user.", TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 16) });
            root.Children.Add(buttons);
            Content = root;
        }
    }
}
