/*
 * Builds a DevExpress grid at runtime from a board report. Columns come from properties of the
 * report's item type that carry a ReportColumn attribute, ordered by Order, and columns flagged
 * Summary get a summed footer. The export button writes the report to a chosen CSV file and offers
 * to open it.
 */
using Garrora.ControlLibrary.Window;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Garrora.CertificateBuilder.Core.CertificateCore;
using System.ComponentModel;

namespace NorvaRo.SystemWindows
{
	/// <summary>
	/// Interaction logic for PropertyReportWindow.xaml
	/// </summary>
	public partial class PropertyReportWindow : GarroraBaseWindow
	{
		/// <summary>
		/// The report must be stored before BuildUI runs. BuildUI also needs the named grid
		/// controls that InitializeComponent creates.
		/// </summary>
		public PropertyReportWindow(ReportOutput<BoardReport> report)
		{
			this.report = report;
			InitializeComponent();

			BuildUI();
		}

		ReportOutput<BoardReport> report;

		private void BuildUI()
		{
			var attributes = new List<ReportColumn>();

			// A null report leaves the grid without columns and the title unchanged.
			if (report != null)
			{
				var reportType = report.GetReportType();

				bool hasSummary = false;

				this.Title = report.ReportTitle;

				foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(reportType))
				{
					// Only the first ReportColumn on a property counts, and properties without one
					// are skipped.
					var match = prop.Attributes.OfType<ReportColumn>().FirstOrDefault();
					if (match != null)
					{
						attributes.Add(match);
					}
				}

				// For example, Orders 3, 1, 2 produce columns in the order 1, 2, 3. List.Sort is
				// unstable, so ties may appear in either order.
				attributes.Sort((a, b) => { return a.Order.CompareTo(b.Order); });

				foreach (var attribute in attributes)
				{
					if (attribute.Summary == true)
					{
						hasSummary = true;
					}

					var bName = attribute.Fieldname;

					var column = new DevExpress.Xpf.Grid.GridColumn()
					{ Header = attribute.Caption, FieldName = bName };

					// The binding is one-way, so grid cells show values without writing back to
					// report items.
					var binding = new System.Windows.Data.Binding(bName)
					{ Mode = System.Windows.Data.BindingMode.OneWay };

					if (column.EditSettings == null)
					{ column.EditSettings = new DevExpress.Xpf.Editors.Settings.TextEditSettings(); }
					column.EditSettings.HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Left;
					if (attribute.Summary == true)
					{
						this.gcReport.TotalSummary.Add(new DevExpress.Xpf.Grid.GridSummaryItem() { FieldName = bName, SummaryType = DevExpress.Data.SummaryItemType.Sum, DisplayFormat = "{0}" });
					}

					column.Binding = binding;
					gcReport.Columns.Add(column);
				}

				// The footer appears only if at least one column asked for a sum.
				gvReport.ShowTotalSummary = hasSummary;

				gcReport.ItemsSource = report.ReportItems;

			}



		}

		private void btnExport_Click(object sender, RoutedEventArgs e)
		{
			var savedlg = new Microsoft.Win32.SaveFileDialog
			{
				Filter = "Comma separated files (*.csv)|*.csv"
			};
			if (savedlg.ShowDialog() == true)
			{
				try
				{
					// The finally block restores the arrow cursor whether the export succeeds or
					// throws.
					System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

					report.ExportResults(savedlg.FileName);

					// Export success is judged by the file existing afterwards; a failed write throws.
					if (System.IO.File.Exists(savedlg.FileName))
					{
						if (MessageBox.Show("Would you like to open the generated file now?", "Open", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
							MessageBoxResult.Yes)
						{
							Core.cUtils.ShellFile(savedlg.FileName);
						}
					}
					else
					{
						MessageBox.Show("There wa an error generating the file, Please try again", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
				catch (Exception)
				{
					// Exceptions from the export or from opening the file both end here, with the
					// same message.
					MessageBox.Show("There wa an error generating the file, Please try again", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
				finally
				{
					System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
				}
			}
		}

	}
}
