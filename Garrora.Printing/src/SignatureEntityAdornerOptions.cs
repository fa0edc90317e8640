/*
 * Adorns a signature entity with Toggle Name and Toggle Date buttons, each of which asks the
 * VisualPage to raise its signature-feature event and then redraw the certificate. Draw lays the
 * buttons out in a row above the signature, from right to left, scaled by the page DPI, and pins
 * any inherited help button to the left edge.
 */
using Garrora.Printing.Shared.Entities;
using System.Drawing;
using System.IO;

namespace Garrora.Printing
{
    public class SignatureEntityAdornerOptions : EntityAdornerOptions
    {
        SignatureEntity AdornedSignature { get; set; }


        public override SizeF Size { get { return new SizeF(100, 25); } }

        /// <summary>
        /// The base constructor runs first, so a help button, when one is added, comes before the
        /// two toggle buttons in Buttons.
        /// </summary>
        public SignatureEntityAdornerOptions(SignatureEntity signature, VisualPage vp) : base(signature, vp)
        {
            this.AdornedSignature = signature;
            this.VisualPage = vp;

            initbuttons();
        }

        void initbuttons()
        {
            Buttons.Add(new AdornerButton() { OnClick = this.ToggleName, Text = "Toggle Name", Image = ImageByteArrays.ToogleName });
            Buttons.Add(new AdornerButton() { OnClick = this.ToggleDate, Text = "Toggle Date", Image = ImageByteArrays.ToggleDate });


        }


        /// <summary>
        /// The certificate is redrawn even when AdornedSignature is null; only the event is
        /// skipped.
        /// </summary>
        void ToggleName()
        {
            if (this.AdornedSignature != null)
                this.VisualPage.RaiseOnAddSignatureFeature(VisualPage.eSignatureAddType.Name, this.AdornedSignature);

            this.VisualPage.DrawCertificate();
        }

        void ToggleDate()
        {
            if (this.AdornedSignature != null)
                this.VisualPage.RaiseOnAddSignatureFeature(VisualPage.eSignatureAddType.Date, this.AdornedSignature);

            this.VisualPage.DrawCertificate();
        }

        public override void Draw(Graphics g, RectangleF adornerTransformedBounds)
        {

            if (AdornedSignature != null)
            {

                int i = 1;
                // Converts 96-DPI design units to the page's DPI.
                float scale = this.VisualPage.DPI / 96f;
                foreach (AdornerButton btn in Buttons)
                {
                    // Example at scale 1 with Right 300 and Top 100: i=1 gives X 270 and i=2 gives
                    // X 245, both at Y 75, with each square 25 wide.
                    RectangleF realtiveArea = new RectangleF(adornerTransformedBounds.Right - PaddingRight - (i * (ButtonWidth * scale)), adornerTransformedBounds.Top - ButtonWidth * scale, ButtonWidth * scale, ButtonWidth * scale);
                    if (btn is HelpButton)
                    {
                        realtiveArea = new RectangleF(adornerTransformedBounds.Left, adornerTransformedBounds.Top - ButtonWidth * scale, ButtonWidth * scale, ButtonWidth * scale);
                        // The help button takes no slot in the row, so after the increment below
                        // the next button still gets i=1.
                        i--;
                    }

                    btn.RelativeArea = realtiveArea;

                    if (btn.Image != null)
                    {
                        using (MemoryStream ms = new MemoryStream(btn.Image))
                        {
                            using (Bitmap image = (Bitmap)System.Drawing.Bitmap.FromStream(ms))
                            {
                                float w = image.Width * scale;
                                float h = image.Height * scale;
                                // The image is drawn at its own pixel size times scale and
                                // centered on the square, so it can be smaller or larger than the
                                // button.
                                g.DrawImage(image, realtiveArea.X + (realtiveArea.Width / 2) - w / 2, realtiveArea.Y + (realtiveArea.Height / 2) - h / 2, w, h);
                            }
                        }
                    }
                    else
                    {
                        g.DrawRectangle(Pens.Black, realtiveArea.X, realtiveArea.Y, realtiveArea.Width, realtiveArea.Height);

                    }

                    i++;

                }


            }
        }
    }

}
