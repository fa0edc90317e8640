/*
 * Shows a Windows Forms message box described by a DisplayMessageContainer, asking yes or no when
 * the container requests it.
 */
namespace Garrora.Utilities
{
    using System.Windows.Forms;
    using Containers;

    public class MessageBoxes
    {
        public static bool? MessageDisplayDelegate(DisplayMessageContainer displayMessageContainer)
        {
            if (displayMessageContainer.InteractiveYesNo)
            {
                return MessageBox.Show(displayMessageContainer.Message, displayMessageContainer.Title,
                    MessageBoxButtons.YesNo, displayMessageContainer.Icon) == DialogResult.Yes;
            }
            else
            {
                MessageBox.Show(displayMessageContainer.Message, displayMessageContainer.Title,
                    MessageBoxButtons.OK, displayMessageContainer.Icon);
            }

            // Null marks a plain OK message, so callers can tell it apart from a yes or no answer.
            return null;
        }
    }
}
