using System.Windows;
using System.Windows.Controls;
using Garrora;
using NorvaRo;
using WelviMex.Models;

namespace WelviMex.Views.StaffArea
{
    /// <summary>
    /// Contains configurations fields related to staff
    /// </summary>
    public partial class StaffFeatures : UserControl
    {
        private CStaffModel StaffModel { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public StaffFeatures()
        {
            InitializeComponent();

            // The group picker is collapsed, not just hidden, so it takes no layout space in
            // editions without groups.
            if (!ApplicationType.ShouldShowGroups())
                pnlGroup.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Must be called before using the window. Sets the view model and it's data
        /// </summary>
        /// <param name="model"></param>
        public void Init(CStaffModel model)
        {
            this.StaffModel = model;
            // Bindings resolve against this model; the constructor leaves DataContext unset, so
            // Init must run before the control is shown.
            this.DataContext = model;
        }
    }
}
