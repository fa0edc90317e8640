/*
 * Represents a single page of a tab control. It keeps its header rectangle and draws an outline
 * the size of its owning control. It draws its children only while it is the owner's selected
 * page. Its Parent is stored as the typed ParentControl, and its HitTest checks the header strip
 * and switches the owner's selection on a hit.
 */
using Garrora.CertificateBuilder.Core.Renderers;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Drawing;

namespace Garrora.CertificateBuilder.Core.Controls
{
    /// <summary>
    /// One page of a tab control; its Parent is always the owning GarroraTabControl.
    /// </summary>
    public class GarroraTabPage : BaseControl
    {
        public string Caption { get; set; }

        /// <summary>
        /// XmlSerializer skips this back reference to the owner.
        /// </summary>
        [XmlIgnore]
        public GarroraTabControl ParentControl { get; private set; }

        public int TabIndex { get; set; }

        public override BaseControl Parent
        {
            get { return ParentControl; }
            set
            {
                // Assigning a parent that is not a GarroraTabControl throws InvalidCastException.
                ParentControl = (GarroraTabControl)value;
            }
        }

        public Rectangle TabArea { get; set; }


        public override bool Visible
        {
            get
            {
                // Visibility comes only from the owner's selection, and the setter has no effect.
                return ParentControl.SelectedTab == this;
            }
            set
            {
            }
        }

        public GarroraTabPage()
            : base()
        {

        }

        public GarroraTabPage(GarroraTabControl parent, int index)
        {
            ParentControl = parent;
            TabIndex = index;
            // A LocationY of 50 matches the header height used below, which places the page body
            // under the header strip.
            LocationY = 50;
            // Headers sit side by side, each 150 wide and 50 tall; index 2 covers x 300 to 450
            // from the owner's left edge.
            TabArea = new Rectangle(index * 150, 0, 150, 50);
        }

        public override void Draw(WireframeRenderer renderer, RenderOptions options)
        {
            PointF loc = GetLocation();

            if (ParentControl != null)
            {
                // The outline uses the owner's Width and Height, not the page's own size.
                renderer.DrawRectangle(Color.Black,
                                       loc.X,
                                       loc.Y,
                                       ParentControl.Width,
                                       ParentControl.Height);

                if (Visible)
                {
                    foreach (BaseControl control in Controls)
                    {
                        control.Draw(renderer, options);
                    }
                }
            }
        }

        public override bool EditorDraggable
        {
            get { return false; }
        }

        public override string ToString()
        {
            return "Tabpage";
        }

        public override bool HitTest(float x, float y, RenderOptions options)
        {
            PointF loc = GetLocation();

            // Bounds are measured from loc.Y - LocationY, which is LocationY above the page's
            // location, where the header strip begins.
            if ((x >= loc.X + TabArea.X) &&
                (x <= (loc.X + TabArea.X + TabArea.Width)) &&
                (y >= loc.Y - LocationY + TabArea.Y) &&
                (y <= (loc.Y - LocationY + TabArea.Height)))
            {
                ParentControl.SelectedTab = this;
                return true;
            }

            return false;
        }
    }
}
