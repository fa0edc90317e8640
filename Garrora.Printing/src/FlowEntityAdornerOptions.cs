/*
 * Adds two buttons above a flow container that move its selected child one place up or down, and
 * paints those buttons at a size scaled for the page's DPI. The constructor fills the inherited
 * Buttons list. Draw places the buttons right to left from the container's top-right corner and
 * stores each button's area on it. Each click handler reorders Children and then asks the
 * VisualPage to reset its render counter, redraw the certificate and update the selected adorners.
 */
using Newtonsoft.Json.Linq;
using Garrora.Printing.Shared;
using Garrora.Printing.Shared.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using Garrora.Printing.Shared.Components;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Garrora.Printing
{
	public class FlowEntityAdornerOptions : EntityAdornerOptions
	{
		FlowContainerEntity AdornedFlow { get; set; }
		public override SizeF Size => new SizeF(100, 25);

		public FlowEntityAdornerOptions(FlowContainerEntity flow, VisualPage vp) : base(flow, vp)
		{
			this.AdornedFlow = flow;
			this.VisualPage = vp;
			initbuttons();
		}

		void initbuttons()
		{
			Buttons.Add(new AdornerButton() { OnClick = MoveUp, Text = "Move Up", Image = ImageByteArrays.Up});
			Buttons.Add(new AdornerButton() { OnClick = MoveDown, Text = "Move Down", Image = ImageByteArrays.Down });
		}

		void MoveUp()
		{
			// Only the first selected child is moved. If no child is selected, nothing happens.
			var selectedChild = AdornedFlow.Children.Find(o => o.Selected);
			if (selectedChild != null)
			{
				var index = AdornedFlow.Children.IndexOf(selectedChild);
				// A child at index 0 is already first, so the move and the repaint are both
				// skipped.
				if (index > 0)
				{
					// Removing the child before inserting it at index - 1 shifts it one place
					// earlier. For example, C at index 2 in [A,B,C] gives [A,B] after the removal
					// and [A,C,B] after the insert.
					AdornedFlow.Children.Remove(selectedChild);
					AdornedFlow.Children.Insert(index-1, selectedChild);

					this.VisualPage.ResetRenderBeforePaintCounter();
					this.VisualPage.DrawCertificate();
					this.VisualPage.UpdateSelectedAdorners();
				}
			}
		}

		void MoveDown()
		{
			var selectedChild = AdornedFlow.Children.Find(o => o.Selected);
			if (selectedChild != null)
			{
				var index = AdornedFlow.Children.IndexOf(selectedChild);
				// The last child cannot move down. Otherwise, with B at index 1 in [A,B,C], the
				// removal leaves [A,C] and inserting at 2 gives [A,C,B].
				if (index < AdornedFlow.Children.Count - 1)
				{
					AdornedFlow.Children.Remove(selectedChild);
					AdornedFlow.Children.Insert(index + 1, selectedChild);
					this.VisualPage.ResetRenderBeforePaintCounter();
					this.VisualPage.DrawCertificate();
					this.VisualPage.UpdateSelectedAdorners();
				}
			}
		}
		public override void Draw(Graphics g, RectangleF adornerTransformedBounds)
		{
			if (AdornedFlow != null)
			{
				var count = 1;
				// Scales sizes against 96 DPI, so at 192 DPI each 25-unit button square becomes 50
				// units.
				var scale = this.VisualPage.DPI / 96;
				foreach (var button in this.Buttons)
				{
					// The button in slot n (count starts at 1) sits n button widths left of Right
					// minus PaddingRight, in a one-button-high strip just above the bounds. With
					// scale 1, Right 500 and padding 0, the slots start at x 475, 450 and so on.
					var buttonAdornerBounds = new RectangleF(adornerTransformedBounds.Right - PaddingRight - (count * (25 * scale)), adornerTransformedBounds.Top - (25 * scale), (25 * scale), (25 * scale));
					// A HelpButton is pinned to the left edge. Reducing count here cancels the
					// count++ below, so the next regular button takes the slot this one would have
					// used.
					if (button as HelpButton != null)
					{
						buttonAdornerBounds = new RectangleF(adornerTransformedBounds.Left, adornerTransformedBounds.Top - (25 * scale), (25 * scale), (25 * scale));
						count -= 1;

					}

					button.RelativeArea = buttonAdornerBounds;
					if (button.Image != null)
					{
						using (MemoryStream ms = new MemoryStream(button.Image))
						{
							using (Bitmap img = (Bitmap)Bitmap.FromStream(ms))
							{
								var w = (img.Width * scale);
								var h = (img.Height * scale);
								// The image keeps its own pixel size times scale and is centred in
								// the square, not stretched to fill it.
								g.DrawImage(img, buttonAdornerBounds.X + (buttonAdornerBounds.Width / 2) - w / 2, buttonAdornerBounds.Y + (buttonAdornerBounds.Height / 2) - h / 2, w, h);
							}
						}
					}
					else
					{
						// A button without an image is drawn as a plain black outline of its
						// square.
						g.DrawRectangle(Pens.Black, buttonAdornerBounds.X, buttonAdornerBounds.Y, buttonAdornerBounds.Width, buttonAdornerBounds.Height);
					}
					count++;
				}
			}
		}
	}
}
