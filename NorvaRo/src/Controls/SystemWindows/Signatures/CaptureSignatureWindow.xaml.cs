/*
 * A dialog that captures a drawn signature and a name, saves them as a new TSignature and hands it
 * back through Result. Init must run before OK is pressed, because the OK handler reads the
 * application mode from the functions object Init stores. In device mode the record is first
 * inserted under an ID from DeviceIDHelper, then reloaded by that ID and updated with the captured
 * data. In any other mode the data is set and the record is added and updated directly.
 */
using Garrora.ControlLibrary.Window;
using Garrora.Data;
using NorvaRo.Controls.ApplicationWindows;
using NorvaRo.HelperWindow.Lookup;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace NorvaRo.Controls.SystemWindows.Signatures
{
    /// <summary>
    /// Interaction logic for CaptureSignatureWindow.xaml
    /// </summary>
    public partial class CaptureSignatureWindow : GarroraBaseWindow, IResultHelperWindow
    {
        private object _Result;

        public object Result
        {
            get { return _Result; }
        }

        private ExternalCertificateFunctions ExFuncs { get; set; }


        public CaptureSignatureWindow()
        {
            InitializeComponent();
        }

        public void Init(object sourceData, ExternalCertificateFunctions externalFuncs, ref bool showWindow)
        {
            ExFuncs = externalFuncs;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var sNew = new TSignature();
            if (ExFuncs.GetApplicationMode() == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device)
            {
                sNew.ID = NorvaRo.Helpers.DeviceIDHelper.GetNextServerID();
                // The allocated ID is kept as PreviouslyAllocatedID, and ClientDBGUID is stamped
                // on the row before the insert.
                sNew.PreviouslyAllocatedID = sNew.ID;
                sNew.OriginatorDBGUID = Garrora.Settings.Certification.Device.ClientDBGUID;
                // Identity insert On keeps the allocated ID instead of letting the database assign one.
                sNew.Add(true, TBase.eIdentityInsertMode.On);
                sNew.SetSomethingChanged();
                // The bitmap and name are set on this instance, re-read by ID, and then saved with
                // Update.
                sNew = new TSignature(sNew.ID, TBase.eReadOptions.Any_USE_WITH_CARE);
                sNew.SignatureData = icSignature.GetBitmap();
                sNew.SignatureName = tbName.Text;
                sNew.Update();
            }
            else
            {
                sNew.SignatureData = icSignature.GetBitmap();
                sNew.SignatureName = tbName.Text;
                sNew.Add();
                sNew.Update();
            }
            // Result stays null when the dialog is cancelled; here it is set before DialogResult,
            // which ends a ShowDialog call.
            _Result = sNew;
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }

    public class SignatureSelectionModel : System.ComponentModel.INotifyPropertyChanged
    {
        private List<TSignature> _Sigs;

        /// <summary>
        /// Assigning a new list raises notification, but adding items to or removing them from the
        /// existing list does not.
        /// </summary>
        public List<TSignature> UsableSignatures { get { return _Sigs; } set { _Sigs = value; RaisePC(nameof(UsableSignatures)); } }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void RaisePC(string pName)
        {
            var h = this.PropertyChanged;
            if (h != null) h(this, new System.ComponentModel.PropertyChangedEventArgs(pName));
        }
    }
}
