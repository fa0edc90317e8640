/*
 * Tree-list counterpart of FoxyGridView with the same reset menu item, hidden checkbox selector
 * column and all-columns chooser mode. The reset item works only once GridControl points to a
 * FoxyWPFGrid.
 */
using System.Collections.Generic;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Bars;

namespace NorvaRo.GeneralControls.Design
{
	public class FoxyTreeListView : TreeListView, IIsFoxyGridView
	{
		public FoxyWPFGrid GridControl { get; set; }
		/// <summary>
		/// Unlike FoxyGridView, no Cast or ToList is applied; the view's own VisibleColumns is
		/// returned as is.
		/// </summary>
		public IList<ColumnBase> FoxyVisibleColumns { get { return this.VisibleColumns; } }

		public FoxyTreeListView()
		{
			BarButtonItem checkItem1 = new BarButtonItem();
			checkItem1.Content = "Reset to default layout";
			checkItem1.ItemClick += new ItemClickEventHandler(this.CheckItem1_ItemClick);
			checkItem1.SetValue(BarItemLinkActionBase.ItemLinkIndexProperty, 0);
			this.ColumnMenuCustomizations.Add(checkItem1);
			this.ColumnChooserColumnDisplayMode = ColumnChooserColumnDisplayMode.ShowAllColumns;
		}

		protected override bool IsCheckBoxSelectorColumnVisible
		{
			get
			{
				return false;
			}
		}

		protected override void BeforeMoveColumnToChooser(BaseColumn column, HeaderPresenterType sourceType)
		{
			base.BeforeMoveColumnToChooser(column, sourceType);
		}

		private void CheckItem1_ItemClick(object sender, ItemClickEventArgs e)
		{
			// With no linked grid, the reset item does nothing.
			if (this.GridControl != null)
			{
				this.GridControl.LoadDesignTimeLayout();
			}
		}
	}
}
