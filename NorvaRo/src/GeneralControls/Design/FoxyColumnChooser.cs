/*
 * Adapts a FoxyColumnChooserWindow to the DevExpress grid's column chooser contract, so the grid's
 * show and hide requests go straight to that window. The same object also acts as its own factory.
 * ApplyState, SaveState and Destroy are empty, so no chooser state is stored or restored here.
 */
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;

namespace NorvaRo.GeneralControls.Design
{
    /// <summary>
    /// Allows datagrid columns to be shown/hidden by ticking boxes.
    /// Child form of TableView to control DX datagrid columns.
    /// </summary>
    public class FoxyColumnChooser : IColumnChooser, IColumnChooserFactory
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public FoxyColumnChooser(FoxyColumnChooserWindow columnChooserControl)
        {
            this.columnChooserControl = columnChooserControl;
        }
        void IColumnChooser.Show()
        {
            this.columnChooserControl.Show();
        }
        void IColumnChooser.Hide()
        {
            this.columnChooserControl.Hide();
        }
        void IColumnChooser.ApplyState(IColumnChooserState state)
        {
        }
        void IColumnChooser.SaveState(IColumnChooserState state)
        {
        }
        void IColumnChooser.Destroy()
        {
        }
        UIElement IColumnChooser.TopContainer
        {
            get { return this.columnChooserControl; }
        }
        public IColumnChooser Create(System.Windows.Controls.Control owner)
        {
            // The owner is ignored, so every grid built from this factory shares the one chooser
            // window.
            return this;
        }
        private readonly FoxyColumnChooserWindow columnChooserControl;
    }
}
