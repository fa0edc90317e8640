/*
 * Plain data holder for one grid column's layout: field name, visibility and position, heading,
 * width and sort settings. ToString gives a short summary for debugging.
 */
using DevExpress.Data;
using DevExpress.XtraGrid;

namespace NorvaRo.GeneralControls.Design
{
	public class FoxyColumn
	{
		public string FieldName { get; set; }
		public int VisibleIndex { get; set; }
		public bool Visible { get; set; }
		public string Heading { get; set; }
		public double Width { get; set; } = -1;
		public ColumnSortOrder SortOrder { get; set; }
		public int SortIndex { get; set; }
		public ColumnSortMode SortMode { get; set; }
		public bool IsSorted { get; set; }

		public override string ToString()
		{
			// Only the field name, visibility and visible index go into the summary. Width,
			// heading and the sort fields are left out.
			return $"[{FieldName}] - Vis:{Visible}, VisIndex:{VisibleIndex}";
		}
	}
}
