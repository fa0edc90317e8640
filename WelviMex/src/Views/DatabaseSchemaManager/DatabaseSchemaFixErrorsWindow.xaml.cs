/*
 * A dialog that lists the manager's schema issues that are fixable and whose fix has not yet
 * succeeded. It binds to itself so the list can be shown.
 */
using WelviMex.Controls_and_Objects.Models;
using System.Collections.Generic;
using System.Windows;
using Garrora.Data.SchemaManagement;

namespace WelviMex.Views.DatabaseSchemaManager
{
    /// <summary>
    /// Interaction logic for DatabaseSchemaFixErrorsWindow.xaml
    /// </summary>
    public partial class DatabaseSchemaFixErrorsWindow 
    {
        public List<SchemaIssueBase> FixErrors { get; set; } = new List<SchemaIssueBase>();
        
        /// <summary>
        /// Both buttons close with DialogResult true, so callers can tell Exit from Run only by
        /// this flag.
        /// </summary>
        public bool abort = false;

        public DatabaseSchemaFixErrorsWindow(Garrora.Data.SchemaManagement.DatabaseSchemaManager manager)
        {
            this.InitializeComponent();
            FixErrors = manager.DataBaseActions.FindAll(o => o.IsFixable && o.FixWasSuccess == false );
            this.DataContext = this; 
        }

        private void btnRun_click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        private void btnExit_click(object sender, RoutedEventArgs e)
        {
            this.abort = true;
            DialogResult = true;
        }
    }
}
