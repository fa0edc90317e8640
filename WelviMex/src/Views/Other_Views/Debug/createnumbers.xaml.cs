/*
 * Debug window that lists verified templates and creates a run of certificate numbers for the
 * selected one, optionally giving each a certificate data record of its own. The button handler
 * parses a count and a start number from text boxes and passes them, with the checkbox state, to
 * CreateCertificateNumbersFromOrder. That method returns how many records it created, and the
 * handler shows the result in a message box.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Documents;
using System.Collections.Generic;
using Garrora.Data;

namespace WelviMex.Views.Other_Views.Debug
{
    /// <summary>
    /// Interaction logic for CreateNumbers.xaml
    /// </summary>
    public partial class CreateNumbers : Window
    {
        public List<TVerifiedTemplate> Types { get; set; }
        public TVerifiedTemplate Type { get; set; }
        public CreateNumbers()
        {
            InitializeComponent();
            Types = TVerifiedTemplate.GetList();
            this.DataContext = this;
        }

        private void BtnCreate_Click(object sender, RoutedEventArgs e)
        {
            // No type selected, or text that is not an integer in either box, ends the click
            // silently with no message.
            if (Type != null)
            {
                int count = 0;
                int number = 0;
                if(Int32.TryParse(tbCount.Text,out count) && Int32.TryParse(tbNumber.Text, out number))
                {
                    // IsChecked is a nullable bool, and .Value throws if the checkbox is ever in
                    // the indeterminate state.
                    int created = CreateCertificateNumbersFromOrder(Type, count, number, chkCreate.IsChecked.Value);
                    MessageBox.Show(string.Format("{0} {1} created",created,Type.Description));
                }
            }
        }

        /// <summary>
        /// Loops count times and saves one TCertificateNumber per pass, starting at start. The
        /// number and the created counter move on only after a pass completes, and created is
        /// returned. For example, count 3 and start 100 with all numbers free give 100, 101 and 102
        /// and return 3.
        /// </summary>
        public int CreateCertificateNumbersFromOrder(Garrora.Data.TVerifiedTemplate t, int count, int start, bool createCerts = false )
        {
            // t is the certificate type
            // Count is the number required.
            int created = 0;
            // If a pass throws, number does not advance, so the next pass tries the same number
            // again.
            int number = start;

            // A count of zero or less returns 0 without touching any data.
            if (count > 0)
            {

                Garrora.Data.TVerifiedTemplate certType = t;

                for (int i = 0; i < count; i++)
                {

                    try
                    {
                        // Each record is tagged with the fixed order marker "DEBUG CREATE" and
                        // with the current application flavour's Minor value.
                        var newCert = new Garrora.Data.TCertificateNumber() { Number = number, TypeCode = t.ShortCode, Flavour = Garrora.TContext.Current.ApplicationFlavour.Minor, SchemaGUID = certType.SchemaGUID, CreatedFromOrderNumber = "DEBUG CREATE" };
                        newCert.Add();

                        if (createCerts)
                        {
                            var newData = new TCertificateData() 
                            { 
                                SchemaGUID = certType.SchemaGUID,
                                SchemaCreationVersion = certType.VersionNumber,
                                BaseColourHex = certType.BaseColourHex,
                                ShortCode = certType.ShortCode,
                                Description = certType.Description
                            };
                            // The data record is added and updated before its ID is read and
                            // linked to the number below.
                            newData.Add();
                            newData.Update();
                            // A number that has data attached is marked Used and then saved with
                            // the link.
                            newCert.Used = true;
                            newCert.CertDataID = newData.ID;
                            newCert.Update();
                        }
                        else
                        {
                            newCert.Update();
                        }

                        number += 1;
                        created += 1;
                    }
                    catch (ConstraintException)
                    {
                        //number already used, no need to do anything
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return created;
        }
    }
}
