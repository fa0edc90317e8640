/*
 * A dialog over a schema manager that records the user's choice in two public flags. Every button
 * sets DialogResult true, so the caller reads the flags instead. Fix and Run sets both, Just Run
 * sets only OkToContinueRunning, and Exit leaves both false.
 */
using System.Windows;
using WelviMex.Controls_and_Objects;
using WelviMex.Controls_and_Objects.Models;
using Garrora.Data.SchemaManagement;

namespace WelviMex.Views.DatabaseSchemaManager
{
    public partial class DatabaseSchemaManagerWindow 
    {
        public bool OkToContinueRunning;
        public bool Fix;

        private Garrora.Data.SchemaManagement.DatabaseSchemaManager m;
        public DatabaseSchemaManagerWindow( Garrora.Data.SchemaManagement.DatabaseSchemaManager manager)
        {
            this.m = manager;
            this.InitializeComponent();
            this.DataContext = manager; 
        }
           
        
        private void btnFixAndRun_Click(object sender, RoutedEventArgs e)
        {
            this.Fix = true;
            this.OkToContinueRunning = true; 
            DialogResult = true;
        }
        private void btnJustRun_Click(object sender, RoutedEventArgs e)
        {
            this.OkToContinueRunning = true; 
            DialogResult = true;
        }
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var action in m.DataBaseActions)
            {
                // Each action's selection is inverted on its own, so a mixed selection flips per
                // item rather than all becoming selected.
                action.SelectedForFix = !action.SelectedForFix;
            }
        }
    }
}
