/*
 * Lookup dialog that lists the signatures with image data that are accessible to the current
 * user's contact, and returns the double-clicked row through Result. The model is filled once in
 * the constructor and set as the data context.
 */
using System.Windows;
using System.Windows.Controls;

using DevExpress.Xpf.Grid;

using NorvaRo.HelperWindow.Lookup;
using Garrora.Data;

namespace NorvaRo.Controls.SystemWindows.Signatures
{
    /// <summary>
    /// Interaction logic for SignatureSelectionWindow.xaml
    /// </summary>
    public partial class SignatureSelectionWindow : Garrora.ControlLibrary.Window.GarroraBaseWindow, IResultHelperWindow
    {
        private object _result;

        #region Accessor

        public object Result
        {
            get
            {
                return _result;
            }
        }

        #endregion

        private SignatureSelectionModel Model;

        public SignatureSelectionWindow()
        {
            InitializeComponent();

            Model = new SignatureSelectionModel();
            Model.UsableSignatures = TSignature.GetAccesibleSignaturesWithImageData(Garrora.TContext.Current.UserInfo.User.ContactID);

            DataContext = Model;
        }

        /// <summary>
        /// Init has an empty body, so showWindow and the other arguments are left unchanged.
        /// </summary>
        public void Init(object sourceData, NorvaRo.Controls.ApplicationWindows.ExternalCertificateFunctions externalFuncs, ref bool showWindow)
        {
            
        }

        private void TableView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Result stays null until a row is double-clicked, and the grid's selected item is
            // stored before DialogResult closes the window.
            _result = GC_Users.SelectedItem;
            DialogResult = true;
        }

    }
}
