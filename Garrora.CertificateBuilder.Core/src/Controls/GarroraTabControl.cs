/*
 * Draws a tab strip. Each child page's header rectangle is outlined and captioned, and the
 * selected one is filled light grey. After the headers, only the selected page's body is drawn.
 * Clicks go through HitTest, which asks each page in turn; a page that is hit makes itself the
 * SelectedTab, so the next Draw shows it. Every child is cast to GarroraTabPage along the way.
 */
using Garrora.CertificateBuilder.Core.Renderers;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;

namespace Garrora.CertificateBuilder.Core.Controls
{
    public class GarroraTabControl : BaseControl
    {
        public GarroraTabPage SelectedTab { get; set; }

        /// <summary>
        /// Each read builds a new list, so adding to or removing from it leaves Controls unchanged.
        /// </summary>
        public List<GarroraTabPage> TabPages
        {
            // The cast throws if any child is not a GarroraTabPage.
            get { return this.Controls.ConvertAll<GarroraTabPage>(o => (GarroraTabPage)o); }
        }

        public GarroraTabControl()
            : base()
        {
            Width = 800;
            Height = 500;
        }


        public override void Draw(WireframeRenderer renderer, RenderOptions options)
        {
            PointF loc = GetLocation();
            float x = loc.X;
            float y = loc.Y;

            foreach (GarroraTabPage page in Controls)
            {
                if (SelectedTab == page)
                {
                    // Header rectangles are in the control's own coordinates, so each one is
                    // offset by the control's location.
                    renderer.FillRectangle(Color.LightGray,
                                          x + page.TabArea.X,
                                          y + page.TabArea.Y,
                                          page.TabArea.Width,
                                          page.TabArea.Height);
                }

                renderer.DrawRectangle(Color.Black,
                                       x + page.TabArea.X,
                                       y + page.TabArea.Y,
                                       page.TabArea.Width,
                                       page.TabArea.Height);

                // The caption's Y is the header's vertical middle; for example, Top 0 and Height
                // 50 give y + 25.
                renderer.DrawString(Color.Black,
                                 page.Caption,
                                 x + page.TabArea.X,
                                 y + page.TabArea.Top + page.TabArea.Height / 2);
            }

            //Default
            if (SelectedTab == null && Controls.Count > 0)
            {
                // With nothing selected, the first page becomes the default. This happens after
                // the headers are drawn, so that header is first filled on the next Draw.
                SelectedTab = (GarroraTabPage)Controls[0];
            }

            if (SelectedTab != null) SelectedTab.Draw(renderer, options);


        }


        public override bool HitTest(float x, float y, RenderOptions options)
        {
            bool result = false;

            foreach (BaseControl control in Controls)
            {
                // Pages are tried in order and the first hit wins; the page that is hit also makes
                // itself selected.
                result = ((GarroraTabPage)control).HitTest(x, y, options);

                if (result)
                {
                    break;
                }
            }

            return result;
        }

        public override string ToString()
        {
            return "Tab Control";
        }
    }
}
