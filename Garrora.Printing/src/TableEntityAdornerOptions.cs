/*
 * Builds and paints the button set for a table entity: remove or add a column, move a column right
 * or left and, when the table's parent is a flow container, move the table up or down among the
 * flow's children. The constructor settles which buttons exist before initbuttons runs. The column
 * handlers call into the table and then refresh the adorners and redraw the certificate. Removal
 * also raises a page edit event and rebuilds the table region creator before that refresh. Draw
 * paints the buttons right to left from the table's top-right corner.
 */
namespace Garrora.Printing
{
	using Garrora.Printing.Shared;
	using Garrora.Printing.Shared.Components;
	using Garrora.Printing.Shared.Entities;
	using System.Drawing;
	using System.IO;
	
	public class TableEntityAdornerOptions : EntityAdornerOptions
	{
		TableEntity AdornedTable { get; set; }
		public override SizeF Size => new SizeF(150, 25);
		/// <summary>
		/// Both flags default to true and change only for ActionListEntity tables.
		/// </summary>
		public bool ShowRemoveButton { get; set; } = true;
		public bool ShowAddButton { get; set; } = true;
		FlowContainerEntity AdornedFlow { get; set; }
		public TableEntityAdornerOptions(TableEntity table, VisualPage vp) : base(table, vp)
		{
			AdornedTable = table;
			VisualPage = vp;

			// AdornedFlow stays null unless the parent is a FlowContainerEntity, and then the up
			// and down buttons are never added.
			var flow = AdornedTable.Parent as FlowContainerEntity;
			if(flow != null)
			{
				AdornedFlow = flow;
			}

			var action = table as ActionListEntity;
			if(action != null)
			{
				// An action-list table shows the add and remove column buttons only in the Matrix
				// or GroupAnswer layout.
				ShowRemoveButton = action.ActionListLayout == ActionListEntity.eActionListLayoutType.Matrix || action.ActionListLayout == ActionListEntity.eActionListLayoutType.GroupAnswer;
				ShowAddButton = action.ActionListLayout == ActionListEntity.eActionListLayoutType.Matrix || action.ActionListLayout == ActionListEntity.eActionListLayoutType.GroupAnswer;
			}

			// Must run after the flags and AdornedFlow are set, because initbuttons reads them to
			// decide which buttons to add.
			initbuttons();
		}

		void initbuttons()
		{
			// The order of the adds fixes placement, since Draw puts the first button nearest the
			// right edge.
			if(ShowRemoveButton)
			{
				Buttons.Add(new AdornerButton(){ OnClick = RemoveColumn, Text = "Remove Column", Image = ImageByteArrays.Remove});
			}

			if(ShowAddButton)
			{
				Buttons.Add(new AdornerButton() { OnClick = AddColumn, Text = "Add Column", Image = ImageByteArrays.Add });
			}

			Buttons.Add(new AdornerButton() { OnClick = MoveRight, Text = "Move Right", Image = ImageByteArrays.Right });
			Buttons.Add(new AdornerButton() { OnClick = MoveLeft, Text = "Move Left", Image = ImageByteArrays.Left });
			if (AdornedFlow != null)
			{
				Buttons.Add(new AdornerButton() { OnClick = MoveUp, Text = "Move Up", Image = ImageByteArrays.Up });
				Buttons.Add(new AdornerButton() { OnClick = MoveDown, Text = "Move Down", Image = ImageByteArrays.Down });
			}
		}

		void MoveUp()
		{
			// MoveUp and MoveDown are reachable only through buttons added when AdornedFlow is
			// non-null. They reorder the flow's first selected child in the same way as the flow
			// adorner options.
			var selectedChild = AdornedFlow.Children.Find(o => o.Selected);
			if (selectedChild != null)
			{
				var index = AdornedFlow.Children.IndexOf(selectedChild);
				if (index > 0)
				{
					AdornedFlow.Children.Remove(selectedChild);
					AdornedFlow.Children.Insert(index - 1, selectedChild);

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



		void MoveLeft()
		{
			if (this.AdornedTable != null)
			{
				this.AdornedTable.MoveColumn(TableEntity.eMoveDirection.Left);
				this.VisualPage.RefreshAdorners();
				this.VisualPage.DrawCertificate();

				
			}
		}
		void MoveRight()
		{
			if (this.AdornedTable != null)
			{
				this.AdornedTable.MoveColumn(TableEntity.eMoveDirection.Right);
				this.VisualPage.RefreshAdorners();
				this.VisualPage.DrawCertificate();
			}
		}

		void AddColumn()
		{
			if (this.AdornedTable != null)
			{
				// Names the column after the new count; a table with 3 columns gets "New Column
				// 4".
				this.AdornedTable.AddColumn("New Column "+(this.AdornedTable.Columns.Count+1));
				this.VisualPage.RefreshAdorners();
				this.VisualPage.DrawCertificate();
			}
		}
		void RemoveColumn()
		{
			// Nothing happens unless a column is currently selected in the editor.
			if (this.AdornedTable != null && AdornedTable.EditorSelectedColumn != null)
			{
				this.AdornedTable.RemoveColumn(AdornedTable.EditorSelectedColumn);
				// The edit event is raised and the region creator rebuilt before the adorners are
				// refreshed and the certificate redrawn.
				this.VisualPage.RaisePageMouseEditOccured();
				this.VisualPage.RecreateTableRegionCreator();
				this.VisualPage.RefreshAdorners();
				this.VisualPage.DrawCertificate();
			}
		}
		public override void Draw(Graphics g, RectangleF adornerTransformedBounds)
		{
			if (AdornedTable != null)
			{
				// Unlike the flow and grid options, count starts at 0 here. The first button's
				// square therefore begins at Right minus PaddingRight and extends one width to the
				// right. With scale 1, Right 500 and padding 0, the buttons start at 500, 475, 450
				// and so on.
				var count = 0;
				var scale = this.VisualPage.DPI / 96;
				var x = TransformComponent.ResolveTranform(this.AdornedTable).Transform.X;
				var w = this.AdornedTable.Size.Width;
				var y = TransformComponent.ResolveTranform(this.AdornedTable).Transform.Y;
				
				foreach (var button in this.Buttons)
				{
					var buttonAdornerBounds = new RectangleF(adornerTransformedBounds.Right - PaddingRight - (count * (25 * scale)), adornerTransformedBounds.Top - (25 * scale), (25 * scale), (25 * scale));
					// A help button is drawn at the left edge, but count is not reduced, so its
					// slot on the right stays empty. Its RelativeArea is set to a square at origin
					// 0,0 rather than at its drawn position. Other buttons get no RelativeArea in
					// this method.
					if (button as HelpButton != null)
					{
						 buttonAdornerBounds = new RectangleF(adornerTransformedBounds.Left, adornerTransformedBounds.Top - (25 * scale), (25 * scale), (25 * scale));
						((HelpButton)button).RelativeArea = new RectangleF(0, 0, (25 * scale), (25 * scale));

					}
					if (button.Image != null)
					{
						using (MemoryStream ms = new MemoryStream(button.Image))
						{
							using (Bitmap img = (Bitmap)Bitmap.FromStream(ms))
							{
								var width = (img.Width * scale);
								var height= (img.Height * scale);
								// Each image is centred in its square at its own size times scale.
								g.DrawImage(img, buttonAdornerBounds.X + (buttonAdornerBounds.Width / 2) - width / 2, buttonAdornerBounds.Y + (buttonAdornerBounds.Height / 2) - height/ 2, width,height);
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
