
/*
 * Builds a printable document from an electrical project's drawing and hands it to a print engine
 * as one package written to a PDF file. The public Print stores the project and options. The
 * private Print then chooses orientation, scale and centring offsets, defines the styles, and
 * creates the first page at grid cell (0,0). It then adds zones, the title, the boards in
 * BoardPurgatory, node entities and finally cables, in that order. In multi-page mode GetPage
 * splits the drawing into A4-sized cells keyed by grid Point and creates each page the first time
 * a node falls in it. In single-page mode everything goes on cell (0,0), shifted by the
 * print_offset fields.
 */
using static ElectricalDesigner.Controls.Canvas;

using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.DBD;
using Garrora.Printing;
using Garrora.Printing.Renderers;
using Garrora.Printing.Shared;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Shared.Entities;


using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ElectricalDesigner.Printing
{
	public class PrintDocumentBuilder
	{

		private PrintEngine engine = new PrintEngine("");
        private DocumentOutline doc = new DocumentOutline();

		private CableRenderer cableRender = new CableRenderer();
		/// <summary>
		/// Maps a grid cell to its page. Cell (0,0) is added by Print before anything else asks for
		/// a page. Because Dictionary.Add throws on an existing key, one instance can run Print
		/// only once.
		/// </summary>
		private Dictionary<Point, PageEntity> CreatedPagesGrid = new Dictionary<Point, PageEntity>();

		public Core.Project.Project PrintProject { get; private set; }


		#region Public Methods
		public void Print(Core.Project.Project project, PrintOptions options)
		{
			PrintProject = project;

            // Options must be set before Print runs, because every step below reads them.
            this.options = options;
            engine.ShowRightHandPrintOptions = false;
			Print();
		}
		#endregion

		#region Main Methods
		/// <summary>
		/// Style classes are matched by name: entities refer to them through ClassName, as zonePen
		/// does in DrawZones.
		/// </summary>
		private void SetupPageStyles()
		{
			if (options.DrawMode == eDisplayMode.FlowLayout)
			{
				doc.AddStyle(new StyleComponent()
				{
					BackColour = Color.FromArgb(198, 28, 75),
					Class = "stBoardHeader"
				});
				doc.AddStyle(new StyleComponent()
				{
					ForeColor = Color.White,
					BackColour = Color.FromArgb(198, 28, 75),
					FontName = "Arial",
					Class = "stWhiteText"
				});
			}
			else
			{
				doc.AddStyle(new StyleComponent()
				{
					BackColour = Color.FromArgb(255, 255, 255),
					Class = "stBoardHeader"
				});
				doc.AddStyle(new StyleComponent()
				{
					ForeColor = Color.Black,
					BackColour = Color.FromArgb(198, 28, 75),
					FontName = "Arial",
					Class = "stWhiteText"
				});
				StyleComponent zp;
				// zonePen is defined only outside FlowLayout, which matches DrawZones drawing
				// zones only in Simplified mode.
				doc.AddStyle(zp = new StyleComponent()
				{
					ForeColor = Color.Red,
					LineWidth = 2,
					Class = "zonePen"
				});
				// The pen becomes dashed only through the first border entry, which is also
				// switched on here.
				zp.Border[0].DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
				zp.Border[0].Enabled = true;
			}
		}

		/// <summary>
		/// Works in inches, multiplying by 96 where pixel sizes are needed.
		/// </summary>
		private void Print()
		{
			bool Landscape = true;
			cableRender.Reset(PrintProject);

			RectangleF bounds = PrintProject.Model.GetBounds(options.DrawMode);
			float w = (bounds.Width - bounds.X) * 96;
			float h = (bounds.Height - bounds.Y) * 96;
			if (options.SinglePage)
			{
				// Turns the page to landscape when the drawing is wider than it is tall, then fits
				// it into a printable area of 11.19 by 7.77 inches (or the same size turned).
				Landscape = w > h;
				if (Landscape)
				{
					nodeEntityScale = BaseRenderer.FitToBoundsScale(new SizeF(bounds.Width, bounds.Height), new SizeF(11.19f, 7.77f));
				}
				else
				{
					nodeEntityScale = BaseRenderer.FitToBoundsScale(new SizeF(bounds.Width, bounds.Height), new SizeF(7.77f, 11.19f));
				}
				// The fit scale is capped at 1, so a small drawing is printed at full size and
				// never enlarged.
				nodeEntityScale = Math.Min(nodeEntityScale, 1.0f);
			}
			SetupPageStyles();

			PageEntity pe = doc.AddPage();
			pe.Landscape = Landscape;
			// These are 11.69 by 8.27 inches at 96 per inch.
			float portrait_height = 1122.24f;
			float portrait_width = 793.92f;
			// In landscape the two page sizes swap, so topage_height takes the shorter side.
			float topage_height = Landscape ? portrait_width : portrait_height;
			float topage_width = Landscape ? portrait_height : portrait_width;
			if (options.DrawMode == eDisplayMode.FlowLayout)
			{
				// In FlowLayout only the vertical position is centred, and only when the scaled
				// drawing is shorter than the page. print_offset_x stays at 0.
				if (h * nodeEntityScale < topage_height)
				{
					print_offset_y = ((topage_height / 2) - (h * nodeEntityScale / 2)) / 96;
				}
			}
			else
			{
				float mx = 0, my = 0;
				// Moves the drawing's top-left corner to the origin, then adds half the page less
				// half the scaled extent. The extent treats bounds.Width and Height as far edges.
				// Example: landscape, scale 1, X=1, Width=6 gives extent 5 inches. The offset is
				// then -1 + (561.12 - 240)/96 = 2.345, putting the centre 3.5 at 5.845, the middle
				// of the page.
				print_offset_x = -bounds.X;
				mx = bounds.X;
				print_offset_y = -bounds.Y;
				my = bounds.Y;

				float a = bounds.Height * 96;
				float b = bounds.Width * 96;
				print_offset_y += ((topage_height / 2) - ((a - (my * 96)) * nodeEntityScale) / 2) / 96;
				print_offset_x += ((topage_width / 2) - ((b - (mx * 96)) * nodeEntityScale) / 2) / 96;
			}

			CreatedPagesGrid.Add(new Point(), pe);
			DrawZones();
			if (options.PrintProjectTitle)
			{
				TextEntity te = new TextEntity();

				te.Text = PrintProject.Title ?? string.Empty;
				pe.Add(te);
			}
			// Boards in BoardPurgatory go on the first page at zero offset, whatever the options
			// say.
			foreach (var item in PrintProject.BoardPurgatory)
			{
				pe.Add(new DistributionBoardPrintEntity(item, new Point(), nodeEntityScale));
			}
			foreach (var item in PrintProject.Model.ProjectSupplies)
			{
				BuildEntity(item);
			}
			// Cables are drawn in a second pass, after BuildEntity has visited every node and
			// created every page the nodes need.
			foreach (var item in PrintProject.Model.ProjectSupplies)
			{
				DrawCable(item);
			}


            // The document scale is applied to the whole document. Entity coordinates above stay
            // in unscaled inches.
            doc.DocumentScale = nodeEntityScale;

            this.engine.Print(new List<PrintEngine.PrintPackage>
              {
                  new PrintEngine.PrintPackage(doc)
                  {
                      Document = doc,
                      OutputFilename = "test.pdf",
                                 }
              });
        }

		/// <summary>
		/// Returns the grid cell and page for a node. A null node, or single-page mode, always gets
		/// cell (0,0).
		/// </summary>
		private Tuple<Point, PageEntity> GetPage(Core.BaseNode node)
		{
			if (options.SinglePage || node == null)
			{
				return new Tuple<Point, PageEntity>(new Point(0, 0), CreatedPagesGrid[new Point(0, 0)]);
			}
			RectangleF bounds = node.GetExtents(options.DrawMode);

			PointF global_location = new PointF(node.X, node.Y);

			float a4_width = 11.69f;

			float a4_height = 8.27f;


			// The cell is the node's top-left position divided by the tile size and floored. For
			// example, (12.0, 3.0) becomes (1.03, 0.36), which is cell (1,0). Negative positions
			// floor into negative cells.
			float xloc = global_location.X / a4_width;
			float yloc = global_location.Y / a4_height;

			int x = (int)Math.Floor(xloc);
			int y = (int)Math.Floor(yloc);
			Point p = new Point(x, y);

			if (CreatedPagesGrid.ContainsKey(p))
			{
				return new Tuple<Point, PageEntity>(p, CreatedPagesGrid[p]);
			}

			// A page is created on first use. It is landscape and labelled with its cell, as in
			// "1,0".
			PageEntity pe = doc.AddPage();
			pe.Landscape = true;
			TextEntity te = new TextEntity();
			pe.Add(te);
			te.Text = $"{p.X},{p.Y}";
			CreatedPagesGrid.Add(p, pe);
			return new Tuple<Point, PageEntity>(p, pe);
		}

		/// <summary>
		/// The shift that moves a node from its place on the whole drawing to its place on the tile
		/// at the given grid cell: minus the cell's column and row times 11.69 and 8.27 inches.
		/// </summary>
		private static PointF PageOffsets(Point cell)
		{
			return new PointF(-cell.X * 11.69f, -cell.Y * 8.27f);
		}

		/// <summary>
		/// Shift in inches set by Print. It is used in single-page mode and for zones and
		/// Simplified cables.
		/// </summary>
		float print_offset_x;
		float print_offset_y;

		private void DrawZones()
		{
			// Zones are drawn only in Simplified mode. They always go on the first page and are
			// shifted by the print offsets.
			if (options.DrawMode == eDisplayMode.Simplified)
			{
				Tuple<Point, PageEntity> page = GetPage(null);
				PointF offsets = page.Item1;
				if (options.SinglePage)
				{
					offsets = new PointF(print_offset_x, print_offset_y);
				}


				foreach (var zone in PrintProject.Model.Zones)
				{
					using (Font font = new Font("Segoe UI", 8.0f, FontStyle.Regular))
					{
						TextEntity te = new TextEntity()
						{
							Transform = new TransformComponent()
							{
								X = (zone.Area.X) + print_offset_x,
								Y = (zone.Area.Y) + (-0.15f) + print_offset_y
							},
							Text = zone.Title
						};
						page.Item2.Add(te);
					}

					RectangleEntity re = new RectangleEntity()
					{
						Transform = new TransformComponent()
						{
							X = (zone.Area.X) + print_offset_x,
							Y = (zone.Area.Y) + print_offset_y
						},
						Size = new SizeComponent() {
							Width = zone.Area.Width,
							Height = zone.Area.Height
						}
					};
					re.ClassName = "zonePen";

					page.Item2.Add(re);
				}
			}
}

		/// <summary>
		/// Adds the entity for one node, then recurses. Each descendant therefore picks its own
		/// page from its own position, and may land on a different tile from its parent.
		/// </summary>
		private void BuildEntity(Core.BaseNode currentNode)
		{
			Tuple<Point, PageEntity> nodePage = GetPage(currentNode);
			PointF offsets = PageOffsets(nodePage.Item1);
			if (options.SinglePage)
			{

				offsets = new PointF(print_offset_x, print_offset_y);
			}
			if (nodePage != null)
			{
                if (options.DrawMode == eDisplayMode.FlowLayout)
                { 
                    if (currentNode is Core.DistributionBoard nodeBoard)
                    {
                        // Boards and fuses use the fit scale, but main supplies are built without
                        // it. Node types not matched here add nothing but are still descended
                        // into.
                        nodePage.Item2.Add(new DistributionBoardPrintEntity(nodeBoard, offsets, nodeEntityScale));
                    }
                    else if (currentNode is Core.MainSupply nodeMainSupply)
                    {
                        nodePage.Item2.Add(new MainSupplyPrintEntity(nodeMainSupply, offsets));
                    }
                    else if (currentNode is Core.Fuse nodeFuse)
                    {

                        RectangleEntity fuseRect = new RectangleEntity();
                        fuseRect.Transform = new TransformComponent()
                        {
                            X = nodeFuse.X + offsets.X,
                            Y = nodeFuse.Y + offsets.Y
                        };
                        fuseRect.Size = new SizeComponent()
                        {
                            Width = nodeFuse.Width,
                            Height = nodeFuse.Height
                        };

                        nodePage.Item2.Add(fuseRect);
                    }
                }
                else
				{
					// Outside FlowLayout only distribution boards produce an entity.
					if (currentNode is Core.DistributionBoard nodeBoard2)
					{
						nodePage.Item2.Add(new DistributionBoardPrintEntity_Simple(nodeBoard2, offsets, nodeEntityScale));
					}
				}
			}
			foreach (Core.BaseNode item in currentNode.Children)
			{
				BuildEntity(item);
			}
		}

		/// <summary>
		/// Walks the whole node tree. For each circuit that has children and a board as parent, it
		/// links the circuit's row to the first child only. In FlowLayout it also links other
		/// parents to each of their children.
		/// </summary>
		private void DrawCable(Core.BaseNode node)
		{
			if(options.DrawMode == eDisplayMode.FlowLayout)
			{
				if (node is Core.Circuit circuit)
				{
					if (circuit.Children.Count > 0)
					{
						if (circuit.Parent is Core.DistributionBoard board)
						{
							float feed_x = board.X + board.Width;
							// The feed point is the board's right edge at the circuit's row. Rows
							// are counted among visible children, below the header, plus 0.075
							// inches. Example: third visible circuit, header 0.5, row height r: y
							// = board.Y + 0.5 + 2r + 0.075.
							float feed_y = board.Y + board.HeaderHeight + (Core.DistributionBoard.ROW_HEIGHT * board.Children.FindAll(o => o.Visible == true).IndexOf(circuit)) + 0.075f;

							bool hasRating = !string.IsNullOrWhiteSpace(circuit.RatedCurrent) && circuit.RatedCurrent != "0";
							var childNode = circuit.Children[0];
							if (childNode != null)
							{

								// The cable goes on the board's page, even if the fed node lies on
								// another tile.
								Tuple<Point, PageEntity> nodePage = GetPage(board);
								PointF offsets = PageOffsets(nodePage.Item1);
								if (options.SinglePage)
								{

									// In single-page mode only a vertical offset applies, because
									// FlowLayout never sets print_offset_x.
									offsets = new PointF(0f, print_offset_y);
								}
								if (nodePage != null)
								{
									float fed_x = childNode.X + offsets.X;
									float fed_y = childNode.Y + (0.150f / 2) + offsets.Y;
									float f_x = feed_x + offsets.X;
									float f_y = feed_y + offsets.Y;

									// The control points sit 0.15 inches straight out from each
									// end, so the curve leaves and enters horizontally.
									BezierEntity be = new BezierEntity(
										new PointF(f_x, f_y),
										new PointF(f_x + 0.15f, f_y),
										new PointF(fed_x - 0.15f, fed_y),
										new PointF(fed_x, fed_y)
									);

									nodePage.Item2.Add(be);
								}
							}
						}
					}
				}
				else if (node.GetType() != typeof(Core.Circuit) && node.GetType() != typeof(Core.DistributionBoard) && node.Children.Count > 0)
				{
					foreach (Core.BaseNode child in node.Children)
					{
						DrawCable(node, child);
					}
				}
            } 
            else
            {
                if (node is Core.Circuit circuit)
                {
                    if (circuit.Children.Count > 0)
                    {
                        if (circuit.Parent is Core.DistributionBoard board)
                        {
                            var childNode = circuit.Children[0];
                            if (childNode != null)
                            {
                                // Simplified cables are built by the cable renderer, which Print
                                // reset for this project.
                                var e = cableRender.CreateCableFromAToB(circuit, childNode, new PointF(print_offset_x, print_offset_y));
                                GetPage(board).Item2.Add(e);
                            }
                        }
                    }
                }
            }
            foreach (Core.BaseNode item in node.Children)
			{
				DrawCable(item);
			}
		}

		/// <summary>
		/// Joins a feed node's right edge, at its vertical middle, to the fed node's left edge at
		/// its FeedOffsetY. The link is a short straight stub 0.15 inches long followed by a curve.
		/// Only vertical page offsets are added; x coordinates are used as they stand.
		/// </summary>
		private void DrawCable(Core.BaseNode feed, Core.BaseNode fed)
		{
			float feed_x = feed.X + feed.Width;
			float feed_y = feed.Y + (feed.Height / 2.0f);
			float fed_x = fed.X;
			float fed_y = fed.Y + fed.FeedOffsetY;
			float cur_x = 0.15f;

			Tuple<Point, PageEntity> nodePage = GetPage(feed);
			PointF offsets = PageOffsets(nodePage.Item1);
			if (options.SinglePage)
			{

				offsets = new PointF(0f, print_offset_y);
			}
			if (nodePage != null)
			{
				float f_x = feed_x + cur_x;
				float f_y = feed_y + offsets.Y;
				BezierEntity be = new BezierEntity(
					new PointF(f_x, f_y),
					new PointF(f_x + 0.15f, f_y),
					new PointF(fed_x - 0.15f, fed_y + offsets.Y),
					new PointF(fed_x, fed_y + offsets.Y)
				);

                LineEntity le = new LineEntity();
                le.LineStart = new TransformComponent() { X = feed_x, Y = feed_y + offsets.Y };
                // The line is given as a start point plus a size, so it runs cur_x to the right
                // with no vertical change.
                le.LineEnd = new SizeComponent() { Width = cur_x, Height = 0 };

				nodePage.Item2.Add(be);
				nodePage.Item2.Add(le);
			}
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Stays 1 unless single-page mode fits the drawing, and never goes above 1.
		/// </summary>
		private float nodeEntityScale = 1.0f;
		private PrintOptions options;
		#endregion
	}
}
