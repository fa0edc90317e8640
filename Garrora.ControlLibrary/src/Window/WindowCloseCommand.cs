/*
 * Closes the Window passed as the command parameter and ignores null or anything else. CanExecute
 * is always true, and CanExecuteChanged is never raised.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Garrora.ControlLibrary.Window
{
    public class WindowCloseCommand : ICommand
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
                wnd.Close();
            }
        }
    }
}
