using ElectricalDesigner.Controls;
using System.ComponentModel;
using System.Windows.Forms;

namespace ElectricalDesigner
{
    /// <summary>
    /// Floating window of toolbox items to drag onto the canvas. Closing it only hides it until
    /// the main window allows a full close.
    /// </summary>
    public class TfrmToolBox : TfrmBase
    {
        public bool alowFullCLose = false;

        private readonly Panel pnlItems = new Panel() { Dock = DockStyle.Fill, AutoScroll = true };

        public TfrmToolBox()
        {
            this.Text = "Toolbox";
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.ClientSize = new System.Drawing.Size(200, 420);
            this.Controls.Add(pnlItems);
        }

        /// <summary>
        /// Items are listed top to bottom in the order they are added.
        /// </summary>
        public void AddItem(ToolboxControl item)
        {
            item.Dock = DockStyle.Top;
            pnlItems.Controls.Add(item);
            item.BringToFront();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!alowFullCLose)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnClosing(e);
        }
    }

    /// <summary>
    /// A NumericUpDown hosted on a tool strip.
    /// </summary>
    public class ToolstripNumericUpDown : ToolStripControlHost
    {
        public ToolstripNumericUpDown(NumericUpDown control) : base(control)
        {
        }

        public NumericUpDown NumericUpDown
        {
            get { return Control as NumericUpDown; }
        }
    }
}
