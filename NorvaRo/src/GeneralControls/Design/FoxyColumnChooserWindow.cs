/*
 * WPF window that hosts a DevExpress ColumnChooserControl and carries the grid view it serves in
 * the View dependency property. Closing the window only hides it, so the same instance and its
 * chooser can be shown again.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Grid;
using System.Windows.Threading;

namespace NorvaRo.GeneralControls.Design
{
	public class FoxyColumnChooserWindow : Window
	{
		internal ColumnChooserControl ColunmChooserControl { get; private set; }
		public FoxyColumnChooserWindow()
		{
			this.DefaultStyleKey = typeof(FoxyColumnChooserWindow);
			this.ColunmChooserControl = new ColumnChooserControl();
			this.Content = this.ColunmChooserControl;

			this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
			this.VerticalContentAlignment = VerticalAlignment.Stretch;
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling the close and hiding instead keeps the window alive. A WPF window that
			// has really closed cannot be shown again.
			e.Cancel = true;
			this.Hide();
			base.OnClosing(e);
		}

		public static readonly DependencyProperty ViewProperty =
			DependencyProperty.Register("View", typeof(GridViewBase), typeof(FoxyColumnChooserWindow), new UIPropertyMetadata(null));

		public GridViewBase View
		{
			get { return (GridViewBase)GetValue(ViewProperty); }
			set { SetValue(ViewProperty, value); }
		}
    
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Once a template is applied, the template part named PART_ColumnChooserControl
			// replaces the control made in the constructor. If the template has no such part, this
			// property becomes null.
			ColunmChooserControl = (ColumnChooserControl)GetTemplateChild("PART_ColumnChooserControl");
		}
	}
}
