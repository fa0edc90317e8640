/*
 * Window listing protective devices for maximum Zs lookup. The constructor loads the device
 * collection, binds the window to itself so the XAML can reach FuseList, and then fits the grid
 * columns to the loaded rows. A FuseAndBreakerException during loading shows a warning and leaves
 * an empty collection. Any other exception type propagates out of the constructor.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.Calculation;
using Garrora.CertificateBuilder.Core.Calculation.Calculators;
using WelviMex.Controls_and_Objects;
using WelviMex.Models;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.Certificates.MaxZs
{
    /// <summary>
    /// Interaction logic for MaxZsTables.xaml
    /// </summary>
    public partial class MaxZsTables : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        public FuseAndBreakerCollection FuseList { get; set; }

        public MaxZsTables()
        {
            InitializeComponent();
            try
            {
                FuseList = FuseAndBreakerCollection.Load();
            }
            catch (FuseAndBreakerCollection.FuseAndBreakerException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error loading protective devices", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                // An empty collection keeps FuseList non-null, so the grid binds to zero rows
                // instead of failing.
                FuseList = new FuseAndBreakerCollection();
            }
            this.DataContext = this;

            // This runs after the data is bound, so the column widths are measured against the
            // loaded rows.
            gvFuse.BestFitColumns();
        }
    }
}
