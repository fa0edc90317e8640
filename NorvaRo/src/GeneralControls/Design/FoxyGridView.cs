/*
 * DevExpress table view that puts a "Reset to default layout" item at the top of each column
 * header menu. It also hides the checkbox selector column and lists every column in the column
 * chooser. The reset item calls LoadDesignTimeLayout on the linked FoxyWPFGrid, so GridControl
 * must be assigned for the item to do anything.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.Grid;
using System.Collections;
using DevExpress.Xpf.Bars;
using System.Windows;

namespace NorvaRo.GeneralControls.Design
{
	public class FoxyGridView : TableView, IIsFoxyGridView
	{
		public FoxyWPFGrid GridControl { get; set; }
		/// <summary>
		/// Cast and ToList build a new list on every access, so changes to the returned list leave
		/// the view's columns untouched.
		/// </summary>
		public IList<ColumnBase> FoxyVisibleColumns { get { return this.VisibleColumns.Cast<ColumnBase>().ToList(); } }

		public FoxyGridView()
		{
			BarButtonItem checkItem1 = new BarButtonItem();
			checkItem1.Content = "Reset to default layout";
			checkItem1.ItemClick += new ItemClickEventHandler(this.CheckItem1_ItemClick);
			// Link index 0 inserts the item first in the column menu, ahead of the built-in
			// entries.
			checkItem1.SetValue(BarItemLinkActionBase.ItemLinkIndexProperty, 0);
			this.ColumnMenuCustomizations.Add(checkItem1);
			this.ColumnChooserColumnDisplayMode = ColumnChooserColumnDisplayMode.ShowAllColumns;
		}

		/// <summary>
		/// Constructor for detail views in master-detail grids. It repeats the same menu and
		/// chooser setup as the parameterless constructor.
		/// </summary>
		public FoxyGridView(MasterNodeContainer masterRootNode, MasterRowsContainer masterRootDataItem, DataControlDetailDescriptor detailDescriptor) : base(masterRootNode, masterRootDataItem, detailDescriptor)
		{
			BarButtonItem checkItem1 = new BarButtonItem();
			checkItem1.Content = "Reset to default layout";
			checkItem1.ItemClick += new ItemClickEventHandler(this.CheckItem1_ItemClick);
			checkItem1.SetValue(BarItemLinkActionBase.ItemLinkIndexProperty, 0);
			this.ColumnMenuCustomizations.Add(checkItem1);
			this.ColumnChooserColumnDisplayMode = ColumnChooserColumnDisplayMode.ShowAllColumns;
		}

		protected override void OnColumnHeaderClick(ColumnBase column, bool isShift, bool isCtrl)
		{
			base.OnColumnHeaderClick(column, isShift, isCtrl);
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
			// Until a grid is linked, the click is ignored.
			if (this.GridControl != null)
			{
				this.GridControl.LoadDesignTimeLayout();
			}
		}
	}
}
