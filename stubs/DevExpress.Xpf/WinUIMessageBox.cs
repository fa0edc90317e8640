// Stand-in for DevExpress's WPF controls: WinUIMessageBox, shown as WPF's own MessageBox.
using System.Windows;

namespace DevExpress.Xpf.WindowsUI
{
    public static class WinUIMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return MessageBox.Show(messageBoxText);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return MessageBox.Show(messageBoxText, caption);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return MessageBox.Show(messageBoxText, caption, button);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return owner == null ? MessageBox.Show(messageBoxText, caption, button, icon) : MessageBox.Show(owner, messageBoxText, caption, button, icon);
        }
    }
}
