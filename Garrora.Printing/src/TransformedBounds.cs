/*
 * Groups a location, size, rotation angle and rotation centre, all settable only within this
 * assembly.
 */
using Garrora.Printing.Core;

namespace Garrora.Printing
{
	public class TransformedBounds
	{
		internal Vector2f Location { get; set; }
		internal System.Drawing.SizeF Size { get; set; }
		internal Vector2f RotationCenter { get; set; }
		internal float Rotation { get; set; }
	}
}
