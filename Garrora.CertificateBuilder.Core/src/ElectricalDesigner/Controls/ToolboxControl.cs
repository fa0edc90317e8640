/*
 * A toolbox entry for the board designer. The constructor stacks a zoomed 32-pixel picture and a
 * caption in a row docked to the top. A left press anywhere on the row starts a copy drag whose
 * data is the DragDropInfo built from the node type, item type and optional creation callback.
 */
using ElectricalDesigner.Core;
using ElectricalDesigner.Core.DragDrop;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ElectricalDesigner.Controls
{
    /// <summary>
    /// One item of the board designer's toolbox: an icon and caption that starts a drag carrying
    /// a DragDropInfo for the node type it creates.
    /// </summary>
    public class ToolboxControl : UserControl
    {
        public enum eToolboxItemType
        {
            DB,
            Circuit1P,
            Circuit3P
        }

        private readonly PictureBox picture;
        private readonly Label caption;

        public DragDropInfo Info { get; private set; }

        public ToolboxControl(Image image, string text, Type nodeType, eToolboxItemType itemType = eToolboxItemType.DB, Action<BaseNode> onCreate = null)
        {
            Info = new DragDropInfo(nodeType, itemType, onCreate);
            Height = 36;
            Dock = DockStyle.Top;
            picture = new PictureBox() { Image = image, SizeMode = PictureBoxSizeMode.Zoom, Width = 32, Dock = DockStyle.Left };
            caption = new Label() { Text = text, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
            // The Fill caption is added before the Left-docked picture so that the picture keeps
            // its 32-pixel strip and the caption takes the rest.
            Controls.Add(caption);
            Controls.Add(picture);
            // The picture and caption cover the whole control, so each needs the handler, or
            // presses on them would start no drag.
            foreach (Control c in new Control[] { this, picture, caption })
            {
                c.MouseDown += Item_MouseDown;
                c.Cursor = Cursors.Hand;
            }
        }

        private void Item_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                DoDragDrop(new DataObject(Info), DragDropEffects.Copy);
            }
        }
    }
}
