using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.Other_Views.Login
{
    /// <summary>
    /// The first step of logging out of field mode: tells the user what logging out does to this device's database.
    /// DialogResult is true when the user goes on.
    /// </summary>
    public class LogoutStage1 : Window
    {
        public LogoutStage1()
        {
            Title = "Log Out";
            Width = 420;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;

            Button btnContinue = new Button { Content = "Continue", Width = 90, Margin = new Thickness(0, 0, 8, 0), IsDefault = true };
            btnContinue.Click += (s, e) => DialogResult = true;
            Button btnCancel = new Button { Content = "Cancel", Width = 90, IsCancel = true };

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(btnContinue);
            buttons.Children.Add(btnCancel);

            StackPanel root = new StackPanel { Margin = new Thickness(16) };
            root.Children.Add(new TextBlock { Text = "Logging out of field mode leaves this device's certificates in their current database and starts a new, empty database for the next user.\n\nMake sure everything has been synced before you continue.", TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 16) });
            root.Children.Add(buttons);
            Content = root;
        }
    }
}
