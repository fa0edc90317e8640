/*
 * Carries one draw result: start index, drawn and total lengths, rendered rectangle, completion
 * flag and row count.
 */
namespace Garrora.Printing.Renderers
{
    public class DrawInfo
    {
        public int Startindex { get; set; }
        public int LengthDrawn { get; set; }
        public int TotalLength { get; set; }

        public RectangleD RenderedSize { get; set; }
        public bool Finished { get; set; }
        public int Rows { get; set; } = 1;

        public DrawInfo()
        {
            // A new instance starts as finished with one row.
            Finished = true;
        }
    }
}
