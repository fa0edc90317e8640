/*
 * Models the column layout of a printable table, in which blocks hold bands and bands hold column
 * definitions, with widths kept as percentages of the parent. The parent links (ParentBlock,
 * ParentTable, ParentBand) carry XmlIgnore, so they are not written to or read from XML.
 * ColumnBlock.Add and TableColumnBand.AddColumn build new items and pick their widths from what
 * the existing siblings already use. UDFEntity is a text entity that the renderer draws as a
 * single string.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Garrora.Printing.Shared.Entities
{
    public abstract class TableItem
    {
        protected TableItem()
        {

        }
    }
	#region TableColumnBand
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class TableColumnBand : TableItem
	{
		public BindingList<TableColumnDefinition> Columns { get; set; } = new BindingList<TableColumnDefinition>();
        public string Caption { get; set; }
        public float Height { get; set; } = 100f;
        public float Width { get; set; } = 100f;
        public int Level { get; set; }
		public string Class { get; set; }
		public Entity.eAlignment HAlignment { get; set; }
		public Entity.eAlignment VAlignment { get; set; }
		[XmlIgnore]
		public ColumnBlock ParentBlock { get; set; }

		public override string ToString()
		{
			return string.Format("Band: {0} - ({1})", Caption, Level);
		}

		/// <summary>
		/// Builds a column that starts at width 100 with one label holding text, so a band with no
		/// columns gets a single full-width column. The column is appended to Columns only when
		/// insert is true. ParentBand is set in both cases, and in the equal-width branch the
		/// existing columns are resized either way.
		/// </summary>
		public TableColumnDefinition AddColumn(string text, bool insert = false)
		{
			TableColumnDefinition col = new TableColumnDefinition() { Width = 100 };
			var txt = new TextEntity() { Text = text };
			col.ParentBand = this;
			col.Labels.Add(txt);

			var items = this.Columns.Count;
			if (items > 0)
			{
				var colWidths = 100.0f / (float)items;
				// The widths must match 100 / count exactly. For example, four columns of 25 each
				// count as equal, so all five columns become 20.
				var areEqual = this.Columns.Where(o => o.Width == colWidths).Count() == this.Columns.Count;

				if (areEqual)
				{
					var w = 100.0f / (items + 1);
					foreach (var o in this.Columns)
						o.Width = w;
					col.Width = w;
				}
				else
				{
					// If the widths are uneven, the new column takes what is left of 100. Columns
					// of 50 and 30 leave 20. A sum of 95 leaves 5, which is raised to 10, so the
					// total becomes 105.
					var sum = this.Columns.Sum(o => o.Width);
					var w = (100.0f - sum);
					if (w < 10f)	// No columns with less than 10 %
						w = 10f;
					col.Width = w;
				}
			}

			if (insert)
				this.Columns.Add(col);

			return col;
		}
		public float SumOfAllColumns()
		{
			float totalWidth = 0;
			foreach (var col in Columns)
				totalWidth += col.Width;

			return totalWidth;
		}
	}
	#endregion

	#region ColumnBlock
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class ColumnBlock : TableItem
	{
		public BindingList<TableColumnBand> Bands { get; set; } = new BindingList<TableColumnBand>();
		/// <summary>
		/// Returns a new list in Bands order, which is empty when no band has that level.
		/// </summary>
		public List<TableColumnBand> GetBandsByLevel(int level)
		{
			List<TableColumnBand> bands = new List<TableColumnBand>();
			foreach (var b in this.Bands)
				if (b.Level == level)
					bands.Add(b);
			return bands;
		}
		public float Width { get; set; }
		public override string ToString()
		{
			return string.Format("Column Block {0}%", this.Width);
		}
		[XmlIgnore]
		public TableEntity ParentTable { get; set; }



		/// <summary>
		/// The new block takes whatever width the existing blocks leave free, so blocks of 40 and
		/// 30 give 30. Once the total reaches or passes 100, the width falls back to 25. The block
		/// is not added to currentBlocks, and its single level-0 band spans the full width.
		/// </summary>
		public static ColumnBlock Add(BindingList<ColumnBlock> currentBlocks)
		{
			var block = new ColumnBlock();

			var totalWidth = currentBlocks.Sum(o => o.Width);
			if (totalWidth >= 100)
				block.Width = 25;
			else
				block.Width = 100 - totalWidth;

			TableColumnBand band = new TableColumnBand() { Width = 100, Level = 0, Height = 25, Caption = "default band" };
			block.Bands.Add(band);

			return block;
		}
	}
	#endregion

	#region TableColumnDefinition
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class TableColumnDefinition : TableItem
	{
		public string Caption { get; set; }
		public string PropertyName { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }
		public string Class { get; set; }
		public string CellClass { get; set; }
		public Entity.eAlignment CellHorizontalAlignment { get; set; }
		public Entity.eVAlignment CellVerticalAlignment { get; set; } = Entity.eVAlignment.Center;
        public List<TextEntity> Labels { get; set; } = new List<TextEntity>();
		public PrintEngine.eFormatType FormatType { get; set; } = PrintEngine.eFormatType.PlainText;
		/// <summary>
		/// Defaults to the first entry of PrintEngine.TextFormatMasks.
		/// </summary>
		public TextFormatMask FormatMask { get; set; } = PrintEngine.TextFormatMasks[0];

		/// <summary>
		/// CalculatedWidth and CalculatedLeft are excluded from XML.
		/// </summary>
		[XmlIgnore]
		public float CalculatedWidth { get; set; }
		[XmlIgnore]
		public float CalculatedLeft { get; set; }
		public Converters.ColumnValueConverter ValueConvert { get; set; }
		public eSummaryType SummaryType { get; set; }
		public enum eSummaryType
		{
			None,
			MAX,
			AVARAGE,
			SUM
		}
		/// <summary>
		/// Shows the first label's text, or "Column" when there are no labels.
		/// </summary>
		public override string ToString()
		{
			if (this.Labels.Count > 0)
				return this.Labels[0].Text;
			return "Column";
		}
		[XmlIgnore]
		public TableColumnBand ParentBand { get; set; }

		public TableColumnDefinition()
		{
		}
	}
	#endregion
	public class UDFEntity : TextEntity
    {
        public enum eRenderType { Title, Value }
        public eRenderType RenderType { get; set; } 
        public string ValueTag { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// In Title mode this is just the title. Otherwise a fixed suffix is appended, and a null
        /// title formats as empty text.
        /// </summary>
        public string DisplayText { get { return (this.RenderType == eRenderType.Title) ? string.Format("{0}", Title) : string.Format("{0} - VAULE", Title); } }

        public override object Clone() { return Core.ObjctCopy.Copy(this); }
        /// <summary>
        /// Hands the whole entity to one DrawString call and returns 1.
        /// </summary>
        public override int Render(Interfaces.IRenderer renderer)
        {
            renderer.DrawString(this); return 1;
        }
    }
}
