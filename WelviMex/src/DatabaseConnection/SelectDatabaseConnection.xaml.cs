/*
 * Shows a modal list of connection names and lets the user pick one, with the window acting as its
 * own binding source through INotifyPropertyChanged. The names arrive through the constructor.
 * Once the content has rendered, the handler looks up the stored default connection, preselects
 * its row in the grid and copies that record's auto-connect flag. OK or a double-click on the grid
 * ends the dialog with a true result, so the window has to be shown with ShowDialog, since setting
 * DialogResult otherwise throws.
 */
using Garrora.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using System.Diagnostics.CodeAnalysis;
using Garrora;
using Garrora.ControlLibrary.Window;
using WelviMex.Licencing;

namespace WelviMex.DatabaseConnection
{
    /// <summary>
    /// Interaction logic for SelectDatabaseConnection.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Cannot break up window class.")]

    public partial class SelectDatabaseConnection : GarroraBaseWindow, INotifyPropertyChanged
    {
        private List<string> _DatabaseNames;
        private string _SelectedDatabase;
        private bool _AutoConnect;

        /// <summary>
        /// Changes made after construction go through this setter so bound controls refresh; the
        /// constructor writes the field directly because no binding exists at that point.
        /// </summary>
        public List<string> DatabaseNames
        {
            get { return _DatabaseNames; }
            set
            {
                _DatabaseNames = value;
                OnPropertyChanged();
            }
        }
        public string SelectedDatabase
        {
            get { return _SelectedDatabase; }
            set
            {
                _SelectedDatabase = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Only Window_ContentRendered sets this, from the stored default connection record, and
        /// only when that record's name appears in DatabaseNames.
        /// </summary>
        public bool AutoConnect
        {
            get { return _AutoConnect; }
            set
            {
                _AutoConnect = value;
                OnPropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Leaves DatabaseNames null until a caller assigns it.
        /// </summary>
        public SelectDatabaseConnection()
        {
            InitializeComponent();
            DataContext = this;
        }

        public SelectDatabaseConnection(List<string> ConnectionNames)
        {
            // Written before InitializeComponent and the DataContext assignment, so the first
            // binding pass already sees the names without a change notification.
            _DatabaseNames = ConnectionNames;
            InitializeComponent();
            DataContext = this;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void DBConnectionsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        [SuppressMessage("Microsoft.Usage", "RECS0021:Warns about calls to virtual member functions occuring in the constructor", Justification = "Nothing virtual here", MessageId = "WelviMex.DatabaseConnection.SelectDatabaseConnection.SelectedDatabase.set(System.String)")]
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            DefaultConnectionRecord defaultConnection = DefaultConnectionsList.GetDefaultConnection();

            if (defaultConnection != null)
            {
                // Stays -1 unless some name equals the default name. IndexOf returns the first
                // equal entry, so with names ["Main", "Test"] and default "Test" the result is 1.
                int numbah = -1;
                foreach (var item in DatabaseNames)
                {
                    if (item == defaultConnection.DefaultConnectionName)
                        numbah = DatabaseNames.IndexOf(item);
                }

                // When the default name is not in the list, nothing is preselected and AutoConnect
                // keeps its current value.
                if (numbah != -1 && DBConnectionsGrid != null)
                {
                    DBConnectionsGrid.SelectedItem = DatabaseNames[numbah];
                    DBConnectionsGrid.CurrentItem = DatabaseNames[numbah];
                    AutoConnect = defaultConnection.AutoConnect;
                }
            }
        }

    }
}
