/*
 * A DevExpress message box whose Yes and No buttons read "Import" and "Delete". Its static Show
 * methods pass a private creator to DXMessageBox.ShowCore, so ShowCore builds this subclass
 * instead of a plain box. The two-argument Show owns the box to the application's main window and
 * offers Yes, No and Cancel with Yes preselected. A Yes result therefore means Import, No means
 * Delete, and Cancel keeps its own label.
 */
using DevExpress.Xpf.Core;
using System.Windows;


namespace WelviMex.Controls
{
    public class QueuedCertificateWarningMessageBox : GarroraWinUIMessageBox
    {
        public QueuedCertificateWarningMessageBox()
            : base()
        {
        }

        public override void OnApplyTemplate()
        {
            // Template parts exist only after the base call has applied the template, so the
            // relabelling must come after it.
            base.OnApplyTemplate();
            base.FindMessageBoxButton("PART_YesButton").Content = "Import";
            base.FindMessageBoxButton("PART_NoButton").Content = "Delete";
        }

        private class queuedCertWarningCreator : DXMessageBoxCreator
        {
            private static queuedCertWarningCreator _Default;

            public static queuedCertWarningCreator Default
            {
                get
                {
                    // The creator is built on first use and then shared by every Show call.
                    if (_Default == null) { _Default = new queuedCertWarningCreator(); }
                    return _Default;
                }
            }

            public override DXMessageBox Create()
            {
                return new QueuedCertificateWarningMessageBox();
            }
        }

        public static new MessageBoxResult Show(string messageBoxText, string caption)
        {
            return DXMessageBox.ShowCore(queuedCertWarningCreator.Default, Application.Current.MainWindow, messageBoxText, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation, MessageBoxResult.Yes, MessageBoxOptions.None, FloatingMode.Window, false, 11500d);
        }

        public static new MessageBoxResult Show(FrameworkElement owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options, FloatingMode desiredFloatingMode, bool allowShowAnimatoin)
        {
            return DXMessageBox.ShowCore(queuedCertWarningCreator.Default, owner, messageBoxText, caption, button, icon, defaultResult, options, desiredFloatingMode, false, 11500d);
        }
    }
}
