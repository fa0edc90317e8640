/*
 * Builds the printable form of a distribution board. The constructor reads the board's position,
 * size, header fields and visible circuits once and turns them into rectangle, text and line
 * entities offset by the page grid. Render later draws the header, border, three header lines and
 * circuit texts through the given renderer. Layout is fixed at construction, so board changes
 * after that need a new instance to show up.
 */
using System.Collections.Generic;
using Garrora.Printing.Interfaces;
using Garrora.Printing.Shared;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Entities;
using ElectricalDesigner.Core;

namespace ElectricalDesigner.Printing
{
    public class DistributionBoardPrintEntity : Entity
    {

        /// <summary>
        /// Board this entity was built from; its fields are read only inside the constructor.
        /// </summary>
        private DistributionBoard _board = null;
        
        private IRectangle rBoarder = null;
        private IRectangle rHeader = null;


        private TextEntity tDesignation = null;
        private TextEntity tLocation = null;
        private TextEntity tbSupply  = null;

        private List<TextEntity> tCircuits = null;
        private System.Drawing.PointF _PageGridOffset;

        public DistributionBoardPrintEntity()
            : base()
        {
        }

        public DistributionBoardPrintEntity(DistributionBoard board, System.Drawing.PointF PageGridOffset, float scale):this()
        {
            _PageGridOffset = PageGridOffset;
            _board = board;
            // Every entity below is placed from x and y, which are the board position shifted by
            // the page grid offset; e.g. board at (10, 20) with offset (5, 5) gives (15, 25).
            float x = board.X + PageGridOffset.X;
            float y = board.Y + PageGridOffset.Y;

            //  Rects
            #region Rects
            rBoarder = new Garrora.Printing.Shared.Entities.RectangleEntity();
            rBoarder.Transform.X = x;
            rBoarder.Transform.Y = y;
            rBoarder.Size.Width = board.Width;
            rBoarder.Size.Height = board.Height;

            // The header spans the full board width but only HeaderHeight tall, so it overlays the
            // top band of the border rectangle with its own style class.
            rHeader = new Garrora.Printing.Shared.Entities.RectangleEntity();
            rHeader.Transform.X = x;
            rHeader.Transform.Y = y;
            rHeader.Size.Width = board.Width;
            rHeader.Size.Height = board.HeaderHeight;
            rHeader.ClassName = "stBoardHeader";
            #endregion Rects

            #region Texts
            tDesignation = new TextEntity();
            // Null board fields become empty strings, so each header text always has a non-null
            // value.
            tDesignation.Text = _board.Designation ?? "";
            tDesignation.Transform.X = rHeader.Transform.X;
            tDesignation.Transform.Y = rHeader.Transform.Y;
            tDesignation.ClassName = "stWhiteText";

            tLocation = new TextEntity();
            tLocation.Text = _board.Location ?? "";
            tLocation.Transform.X = rHeader.Transform.X;
            // The three header lines stack 0.15 apart from the header's top edge: designation at
            // +0, location at +0.15, supply at +0.30.
            tLocation.Transform.Y = rHeader.Transform.Y + 0.15f;
            tLocation.ClassName = "stWhiteText";

            tbSupply = new TextEntity();
            tbSupply.Text = _board.FedFrom ?? "";
            tbSupply.Transform.X = rHeader.Transform.X;
            tbSupply.Transform.Y = rHeader.Transform.Y + 0.30f;
            tbSupply.ClassName = "stWhiteText";

            tCircuits = new List<TextEntity>();
            // Circuit rows begin directly under the header and move down one ROW_HEIGHT per
            // visible circuit.
            float YOffset = y + board.HeaderHeight;
            foreach (Circuit circuit in board.Children)
            {
                // Hidden circuits are skipped before YOffset advances, so visible rows close up
                // without gaps; with circuits A, hidden B and C, C lands on the second row.
                if (!circuit.Visible) continue;
                TextEntity tCircuit = new TextEntity();
                tCircuit.Text = circuit.DisplayText;
                tCircuit.Transform.X = rBoarder.Transform.X;
                tCircuit.Transform.Y = YOffset;
                // With AutoSize off, the text uses the fixed box set here: full board width by one
                // row high.
                tCircuit.AutoSize = false;
                tCircuit.Size = new SizeComponent()
                {
                    Width = board.Width,
                    Height = DistributionBoard.ROW_HEIGHT
                };
                // A separator line sits at the top edge of each row; it goes into Children, not
                // tCircuits, so this Render does not draw it itself.
                LineEntity lCircuitLine = new LineEntity();
                lCircuitLine.Transform.Y = YOffset;
                lCircuitLine.Transform.X = rBoarder.Transform.X;
                lCircuitLine.Size.Width = rBoarder.Size.Width;
                lCircuitLine.Size.Height = 1.0f;
                Children.Add(lCircuitLine);
                tCircuits.Add(tCircuit);
                YOffset += DistributionBoard.ROW_HEIGHT;
            }
            #endregion Texts       
        }

        public override object Clone()
        {
            return null;
        }
     
        public override int Render(IRenderer renderer)
        {
            #region Rect
            // The header is drawn before the border and all texts after both, so text ends up last
            // in draw order.
            renderer.DrawRectangle(rHeader);
            renderer.DrawRectangle(rBoarder);
            #endregion Rect

            #region Text
            renderer.DrawString(tDesignation);
            renderer.DrawString(tLocation);
            renderer.DrawString(tbSupply);

            foreach (TextEntity item in tCircuits)
            {
                renderer.DrawString(item);
            }
            #endregion Text

            return 4 + tCircuits.Count;
        }

    }
}
