/*
 * Minimizes the Window parameter by sending a system command message to its native handle. Null
 * and non-window parameters are ignored.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Garrora.ControlLibrary.Window
{
    public class WindowMinimizeCommand : ICommand
    {
        public bool CanExecute( object parameter )
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute( object parameter )
        {
            System.Windows.Window wnd = parameter as System.Windows.Window;

            if ( wnd != null )
            {
                // The message goes through the window's own system-command handling rather than
                // through a change to WindowState.
                WindowInteropHelper helper = new WindowInteropHelper( wnd );
                Native.SendMessage( helper.Handle, Native.WM_SYSCOMMAND, new IntPtr( Native.SC_MINIMISE ), IntPtr.Zero );
            }
        }
    }
}
