/*
 * A DevExpress message box whose OK button reads "Unlock". Its static Show methods hand a private
 * creator to DXMessageBox.ShowCore, so the box that gets built is this subclass. The two-argument
 * Show owns it to the application's main window and offers OK and Cancel with OK preselected, so
 * an OK result means the user chose Unlock.
 */
using DevExpress.Xpf.Core;
using System.Windows;


namespace WelviMex.Controls
{
    public class UnlockWarningMessageBox : GarroraWinUIMessageBox
    {
        public UnlockWarningMessageBox()
            : base()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // This runs after the base call because the named button exists only once the template
            // has been applied.
            base.FindMessageBoxButton("PART_OkButton").Content = "Unlock";
        }

        private class UnlockWarningMessageBoxCreator : DXMessageBoxCreator
        {
            private static UnlockWarningMessageBoxCreator _Default;

            public static UnlockWarningMessageBoxCreator Default
            {
                get
                {
                    if (_Default == null) { _Default = new UnlockWarningMessageBoxCreator(); }
                    return _Default;
                }
            }

            public override DXMessageBox Create()
            {
                return new UnlockWarningMessageBox();
            }
        }

        public static new MessageBoxResult Show(string messageBoxText, string caption)
        {
            return DXMessageBox.ShowCore(UnlockWarningMessageBoxCreator.Default, Application.Current.MainWindow, messageBoxText, caption, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.None, FloatingMode.Window, false, 11500d);
        }

        /// <summary>
        /// The caller chooses the owner, buttons, icon and default result; the relabelled button
        /// only appears when the chosen button set includes OK.
        /// </summary>
        public static new MessageBoxResult Show(FrameworkElement owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options, FloatingMode desiredFloatingMode, bool allowShowAnimatoin)
        {
            return DXMessageBox.ShowCore(UnlockWarningMessageBoxCreator.Default, owner, messageBoxText, caption, button, icon, defaultResult, options, desiredFloatingMode, false, 11500d);
        }
    }
}
