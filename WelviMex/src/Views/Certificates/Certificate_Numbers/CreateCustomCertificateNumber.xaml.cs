/*
 * Dialog for choosing a custom certificate number for one schema, starting from a given minimum.
 * The constructor looks up the schema's template before the window is built. Apply checks the
 * entered number against the numbers already used for that schema; if it is free, the number and
 * template details go into numberToUse and the dialog closes with a true result. Cancel clears
 * numberToUse and closes with false.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Garrora.Data;
using Garrora.Data_Classes.DBModels;
using Garrora.ControlLibrary.Window;

namespace WelviMex.Views.Certificates.Certificate_Numbers
{
    /// <summary>
    /// Interaction logic for CreateCustomCertificateNumber.xaml
    /// </summary>
    public partial class CreateCustomCertificateNumber : GarroraBaseWindow, INotifyPropertyChanged
    {
        private int _Number;
        /// <summary>
        /// The setter raises PropertyChanged so bound controls show the new number.
        /// </summary>
        public int Number { get => _Number; set { _Number = value; OnPropertyChanged(); } }

        private string SchemaGUID;
        private TVerifiedTemplate Template;

        public MCertificateNumberAndTemplateLight numberToUse;
 
        public CreateCustomCertificateNumber(int minNumber, string schemaGUID)
        {
            // Number is set before DataContext is assigned, so the bindings read the starting
            // value as soon as they attach.
            Number = minNumber;
            SchemaGUID = schemaGUID;
            Template = GetTemplate();

            InitializeComponent();
            DataContext = this;
        }

        public TVerifiedTemplate GetTemplate()
        {
            // Returns the first certificate whose SchemaGUID equals this dialog's schema.
            return App.ApplicationContainer.CertificateServices.AllCertificates.Find(t => t.SchemaGUID == SchemaGUID);
        }


        #region PROPERTY CHANGE
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion



        #region INTERACTION
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            numberToUse = null;
            DialogResult = false;
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // A number already used for this schema leaves the dialog open with a warning, so the
            // caller never gets a duplicate.
            var existingCertificate = TCertificateNumber.GetUsedForType(SchemaGUID).Find(n => n.Number == Number);

            if (existingCertificate == null)
            {
                var numberInfo = new MCertificateNumberAndTemplateLight(SchemaGUID, Template.Description, Template.ShortCode, Template.BaseColourHex, "", false, Number);

                numberToUse = numberInfo;

                // Setting DialogResult closes the window, and the caller then reads numberToUse.
                DialogResult = true;
            }
            else
                MessageBox.Show("There is a certificate already assigned to this number, please enter another", "Number assigned", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        #endregion



    }
}
