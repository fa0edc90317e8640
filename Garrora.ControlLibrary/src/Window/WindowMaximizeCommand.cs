/*
 * Toggles the Window parameter between maximized and restored by sending a system command message
 * to its native handle. Null and non-window parameters are ignored.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Garrora.ControlLibrary.Window
{
    public class WindowMaximizeCommand : ICommand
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
                // Only a maximized window is restored; any other state, including minimized, is
                // maximized.
                if ( wnd.WindowState == WindowState.Maximized )
                {
                    WindowInteropHelper helper = new WindowInteropHelper( wnd );
                    Native.SendMessage( helper.Handle, Native.WM_SYSCOMMAND, new IntPtr( Native.SC_RESTORE ), IntPtr.Zero );
                }
                else
                {
                    WindowInteropHelper helper = new WindowInteropHelper( wnd );
                    Native.SendMessage( helper.Handle, Native.WM_SYSCOMMAND, new IntPtr( Native.SC_MAXIMISE ), IntPtr.Zero );
                }
            }
        }
    }
}
