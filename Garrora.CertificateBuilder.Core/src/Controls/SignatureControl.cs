/*
 * Draws a placeholder box labelled Signature and binds the control to signature data when it is
 * added. On desktop the box uses the stored render size at the plain location. In other modes it
 * uses the mode-specific location and width, clipped to the box.
 */
using Garrora.CertificateBuilder.Core.Renderers;
using Garrora.Data;
using System.CodeDom.Compiler;
using System.Drawing;
using System.ComponentModel.Design;

namespace Garrora.CertificateBuilder.Core.Controls
{
    public class SignatureControl : BaseControl
    {
        public bool ShowInCert { get; set; }
        public string SignatureNameField { get; set; }
        public string SignatureDateField { get; set; }
        public string SignaturePositionField { get; set; }

        public override void OnAdded()
        {
            // The binding is set before base.OnAdded runs, so that step already sees a signature
            // object binding.
            Binding.DBObjectType = typeof(TSignatureInstance).Name;
            Binding.DataType = "OBJECT";

            base.OnAdded();
        }

        public override void Draw(WireframeRenderer renderer, RenderOptions options)
        {
            if (options.DeviceMode == RenderOptions.eDeviceMode.Desktop)
            {

                PointF loc = GetLocation();
                renderer.DrawRectangle(Color.SlateGray, loc.X, loc.Y, RenderWidth, RenderHeight);

                using (Font f = new Font("Arial", 8, FontStyle.Regular))
                {
                    SizeF sz = renderer.MeasureString("Signature", f);

                    // The label is centred vertically: RenderHeight 40 and a text height of 12 put
                    // it 14 below the top.
                    renderer.DrawString(Color.SlateGray, "Signature", loc.X, loc.Y + (RenderHeight / 2) - (sz.Height / 2));
                }

            }
            else
            {
                PointF loc = GetLocation(options);

                float y = loc.Y;

                // The tablet-layout Y overrides the location's Y in tablet mode.
                if (options.DeviceMode == RenderOptions.eDeviceMode.Tablet)
                    y = TabletDimensions.Y;
                // The clip keeps the label inside the box, and ResetClip afterwards stops it from
                // limiting later drawing.
                renderer.SetClip(loc.X, y, GetSize(options).Width, RenderHeight);
                renderer.DrawRectangle(Color.SlateGray, loc.X, y, GetSize(options).Width, RenderHeight);


                using (Font f = new Font("Arial", 8, FontStyle.Regular))
                {
                    SizeF sz = renderer.MeasureString("Signature", f);

                    renderer.DrawString(Color.SlateGray, "Signature", loc.X, y + (RenderHeight / 2) - (sz.Height / 2));
                }
                renderer.ResetClip();
            }

            base.Draw(renderer, options);
        }
    }
}
