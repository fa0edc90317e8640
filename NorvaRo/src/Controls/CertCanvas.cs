/*
 * Builds a Canvas that is sized and placed from a Section, so one section of a laid-out
 * certificate can be drawn. Its height, width and Canvas offsets come from the section's
 * calculated and render values, so it must sit inside a parent Canvas.
 */
using Garrora.CertificateBuilder.Core.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorvaRo.Controls
{
    public class CertCanvas : Canvas
    {
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
        }


        public CertCanvas()
        {

        }
        public CertCanvas(Section section)
        {

            Height = section.CalculatedHeight;
            // A section that fits its parent takes the parent's calculated width rather than its
            // own.
            if (!section.FitParentWidth)
            {
                Width = section.CalculatedWidth;
            }
            else
            {
                HorizontalAlignment = HorizontalAlignment.Stretch;
                Width = section.Parent.CalculatedWidth;
            }
            SnapsToDevicePixels = true;
            Canvas.SetTop(this, section.RenderLocationY);
            Canvas.SetLeft(this, section.RenderLocationX);
        }
    }
}
