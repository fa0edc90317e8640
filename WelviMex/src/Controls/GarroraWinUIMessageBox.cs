using DevExpress.Xpf.Core;
using System.Windows;

namespace WelviMex.Controls
{
    /// <summary>
    /// The program's message box; subclasses change its buttons' captions in OnApplyTemplate and
    /// show themselves through their own creator.
    /// </summary>
    public class GarroraWinUIMessageBox : DXMessageBox
    {
        /// <summary>
        /// The creator makes ShowCore build this subclass instead of a plain DXMessageBox, so the
        /// subclass's OnApplyTemplate applies.
        /// </summary>
        private class GarroraWinUIMessageBoxCreator : DXMessageBoxCreator
        {
            public static readonly GarroraWinUIMessageBoxCreator Default = new GarroraWinUIMessageBoxCreator();

            public override DXMessageBox Create()
            {
                return new GarroraWinUIMessageBox();
            }
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            // The owner is the application's main window, with only an OK button and no icon.
            return Show(Application.Current.MainWindow, messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(FrameworkElement owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            // Every overload goes through the same creator and passes false for the animation
            // flag.
            return DXMessageBox.ShowCore(GarroraWinUIMessageBoxCreator.Default, owner, messageBoxText, caption, button, icon, MessageBoxResult.None, MessageBoxOptions.None, FloatingMode.Window, false, 11500d);
        }

        public static MessageBoxResult Show(FrameworkElement owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options, FloatingMode desiredFloatingMode, bool allowShowAnimatoin)
        {
            // allowShowAnimatoin is not passed on; false is always used.
            return DXMessageBox.ShowCore(GarroraWinUIMessageBoxCreator.Default, owner, messageBoxText, caption, button, icon, defaultResult, options, desiredFloatingMode, false, 11500d);
        }
    }
}
