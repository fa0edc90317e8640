/*
 * Bundles the title, message text, Windows Forms icon and yes/no interaction flag that describe
 * one message box.
 */
using System;
using System.Windows.Forms;

namespace Garrora.Containers
{
    public class DisplayMessageContainer
    {
        public String Title { get; set; }

        public String Message { get; set; }

        public Boolean InteractiveYesNo { get; set; }

        public MessageBoxIcon Icon { get; set; }

    }
}
