using Garrora.CSV;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WelviMex.CSV
{
    /// <summary>
    /// Lists the warnings a CSV import raised: the line of the file, what was wrong, what the
    /// import did about it and how serious it was.
    /// </summary>
    public class Warning : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        /// <summary>
        /// Columns are declared by hand, so only the four below are shown, and the grid can't be
        /// edited.
        /// </summary>
        private readonly DataGrid warningsGrid = new DataGrid
        {
            AutoGenerateColumns = false,
            IsReadOnly = true,
            Margin = new Thickness(5)
        };

        public Warning()
        {
            Title = "Import Warnings";
            Width = 700;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Each binding path must match an ImportWarning property name. A wrong name shows an
            // empty column without any error.
            warningsGrid.Columns.Add(new DataGridTextColumn { Header = "Line", Binding = new Binding("LineNumber") });
            warningsGrid.Columns.Add(new DataGridTextColumn { Header = "Warning", Binding = new Binding("Warning"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            warningsGrid.Columns.Add(new DataGridTextColumn { Header = "Action Taken", Binding = new Binding("ActionTaken"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            warningsGrid.Columns.Add(new DataGridTextColumn { Header = "Level", Binding = new Binding("Level") });

            Content = warningsGrid;
        }

        public void Init(List<ImportWarning> warnings)
        {
            // The grid shows the list as passed. A List raises no change notices, so items added
            // later don't appear.
            warningsGrid.ItemsSource = warnings;
        }
    }
}
