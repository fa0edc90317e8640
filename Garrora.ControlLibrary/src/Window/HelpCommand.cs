using System;
using System.Windows.Input;

namespace Garrora.ControlLibrary.Window
{
    public class HelpCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Only a GarroraBaseWindow parameter toggles its help panel; other windows and null
            // are ignored.
            GarroraBaseWindow wnd = parameter as GarroraBaseWindow;

            if (wnd != null)
            {
                wnd.ToogleHelpPanel();
            }
        }
    }
}
