/*
 * Code-behind for a view that edits one DateRangeFilter. FilterControlBase passes in the filter,
 * which becomes the binding source outside design mode.
 */
using WelviMex.Controls_and_Objects.Models;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.Filter
{
    /// <summary>
    /// Interaction logic for DateRangeFilterControl.xaml
    /// </summary>
    public partial class DateRangeFilterControl : UserControl
    {
        public DateRangeFilter Model { get; set; }
        public DateRangeFilterControl(DateRangeFilter model)
        {
            // Model is set before the XAML loads, but binding still waits for the DataContext
            // below.
            Model = model;
            InitializeComponent();
            if (!App.IsDesignMode)
            {
                this.DataContext = Model;
            }
        }
    }
}
