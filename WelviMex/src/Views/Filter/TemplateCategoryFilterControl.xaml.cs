/*
 * Code-behind for a view that edits one TemplateCategoryFilter. It asks the model to refresh its
 * drop-down lists whenever the control is loaded.
 */
using WelviMex.Controls_and_Objects.Models;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.Filter
{
    public partial class TemplateCategoryFilterControl : UserControl
    {
        public TemplateCategoryFilter Model { get; set; }
        public TemplateCategoryFilterControl()
        {
        }
        public TemplateCategoryFilterControl(TemplateCategoryFilter model)
        {
            InitializeComponent();
            Model = model;
            if (!App.IsDesignMode)
            {
                this.DataContext = Model;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The guard covers the parameterless constructor, which leaves Model null. Loaded can
            // fire again if the control is re-added to the visual tree.
            if(Model != null)
                Model.RefreshDropDowns();
        }
    }
}
