/*
 * Puts four buttons above a grid entity that add or remove a row or a column, and paints them in a
 * strip just above the grid's top edge. Each click handler passes the change to the grid and then
 * redraws the certificate. Draw lays the buttons out right to left, in the order they were added,
 * and stores each computed square on its button.
 */
using Newtonsoft.Json.Linq;
using Garrora.Printing.Shared;
using Garrora.Printing.Shared.Entities;
using System.IO;
using Garrora.Printing.Shared.Components;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Garrora.Printing
{
	public class GridEntityAdornerOptions : EntityAdornerOptions
	{
		GridEntity AdornedGrid { get; set; }
		public override SizeF Size => new SizeF(100, 25);

		public GridEntityAdornerOptions(GridEntity flow, VisualPage vp) : base(flow, vp)
		{
			this.AdornedGrid = flow;
			this.VisualPage = vp;
			initbuttons();
		}

		void initbuttons()
		{
			Buttons.Add(new AdornerButton() { OnClick = AddRow, Text = "Add Row", Image = ImageByteArrays.Add_Row });
			Buttons.Add(new AdornerButton() { OnClick = RemoveRow, Text = "Remove Row", Image = ImageByteArrays.Remove_Row });
			Buttons.Add(new AdornerButton() { OnClick = AddColumn, Text = "Add Column", Image = ImageByteArrays.Add_Col });
			Buttons.Add(new AdornerButton() { OnClick = RemoveColumn, Text = "Remove Column", Image = ImageByteArrays.Remove_Col });
		}

		void AddRow()
		{
			// The grid call is skipped when no grid is set, but the certificate is still redrawn
			// after every click.
			if (this.AdornedGrid != null)
			{
				this.AdornedGrid.AddRow();
			}
			this.VisualPage.DrawCertificate();
		}

		void AddColumn()
		{
			if (this.AdornedGrid != null)
			{
				this.AdornedGrid.AddColumn();
			}
			this.VisualPage.DrawCertificate();
		}
		void RemoveRow()
		{
			if (this.AdornedGrid != null)
			{
				this.AdornedGrid.RemoveRow();
			}
			this.VisualPage.DrawCertificate();
		}

		void RemoveColumn()
		{
			if (this.AdornedGrid != null)
			{
				this.AdornedGrid.RemoveColumn();
			}
			this.VisualPage.DrawCertificate();
		}
		public override void Draw(Graphics g, RectangleF adornerTransformedBounds)
		{
			if (AdornedGrid != null)
			{
				// Starting count at 1 places the first button one full width left of Right minus
				// PaddingRight. With scale 1 and padding 0, the four buttons start at Right-25,
				// Right-50, Right-75 and Right-100.
				var count = 1;
				var scale = this.VisualPage.DPI / 96;
				foreach (var button in this.Buttons)
				{
					var buttonAdornerBounds = new RectangleF(adornerTransformedBounds.Right - PaddingRight - (count * (25 * scale)), adornerTransformedBounds.Top - (25 * scale), (25 * scale), (25 * scale));

					// The help button goes to the left edge, and the decrement keeps the regular
					// buttons' slots packed together.
					if (button as HelpButton != null)
					{
						buttonAdornerBounds = new RectangleF(adornerTransformedBounds.Left, adornerTransformedBounds.Top - (25 * scale), (25 * scale), (25 * scale));
						count -= 1;

					}

					// The square is stored on the button on every draw, so it follows the current
					// bounds and scale.
					button.RelativeArea =  buttonAdornerBounds;
					if (button.Image != null)
					{
						using (MemoryStream ms = new MemoryStream(button.Image))
						{
							using (Bitmap img = (Bitmap)Bitmap.FromStream(ms))
							{
								var w = (img.Width * scale);
								var h = (img.Height * scale);
								// The image is centred inside its square at its own size times
								// scale.
								g.DrawImage(img, buttonAdornerBounds.X + (buttonAdornerBounds.Width / 2) - w / 2, buttonAdornerBounds.Y + (buttonAdornerBounds.Height / 2) - h / 2, w, h);
							}
						}
					}
					else
					{
							g.DrawRectangle(Pens.Black, buttonAdornerBounds.X, buttonAdornerBounds.Y, buttonAdornerBounds.Width, buttonAdornerBounds.Height);
					}
					count++;
				}
			}
		}
	}
}
