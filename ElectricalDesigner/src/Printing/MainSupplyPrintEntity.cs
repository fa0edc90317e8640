/*
 * Prints the main supply as a single rectangle. The constructor places it at the supply's position
 * shifted by the page grid offset, using the supply's own width and height. Render draws only that
 * rectangle and returns 1.
 */
using Garrora.Printing.Interfaces;
using Garrora.Printing.Shared;
using Garrora.Printing.Shared.Entities;
using ElectricalDesigner.Core;

namespace ElectricalDesigner.Printing
{
    public class MainSupplyPrintEntity : Entity
    {

        private MainSupply _Supply = null;
        
        private IRectangle rBoarder = null;

        public MainSupplyPrintEntity()
            : base()
        {
        }

        public MainSupplyPrintEntity(MainSupply mainsupply, System.Drawing.PointF PageGridOffset):this()
        {
            _Supply = mainsupply;
            // For example, a supply at (2, 3) with offset (10, 10) gives a rectangle at (12, 13).
            float x = mainsupply.X + PageGridOffset.X;
            float y = mainsupply.Y + PageGridOffset.Y;

            rBoarder = new Garrora.Printing.Shared.Entities.RectangleEntity();
            rBoarder.Transform.X = x;
            rBoarder.Transform.Y = y;
            rBoarder.Size.Width = mainsupply.Width;
            rBoarder.Size.Height = mainsupply.Height;

        }

        public override object Clone()
        {
            return null;
        }
     
        public override int Render(IRenderer renderer)
        {
            renderer.DrawRectangle(rBoarder);
            return 1;
        }

    }
}
