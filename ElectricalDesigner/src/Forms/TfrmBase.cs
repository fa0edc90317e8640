using System.Drawing;
using System.Windows.Forms;

namespace ElectricalDesigner
{
    /// <summary>
    /// Base of the designer's windows: one font and icon-less, resizable look.
    /// </summary>
    public class TfrmBase : Form
    {
        public TfrmBase()
        {
            this.Font = new Font("Segoe UI", 8.25F);
            this.ShowIcon = false;
        }
    }
}
