/*
 * Loads an encrypted recovery file, decrypts it to certificate JSON, and shows that JSON in the
 * window. It can then create a new certificate record from the JSON. The certificate type is
 * picked from a menu of verified templates sorted by short code. The shared Recovery field links
 * the two steps: creation needs a loaded file first, and it asks for confirmation before making
 * another certificate from the same file.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelviMex.Views.Certificates.Recovery
{
    /// <summary>
    /// Interaction logic for CertificateRecovery.xaml
    /// </summary>
    public partial class CertificateRecovery : Window
    {
        /// <summary>
        /// Holds the decrypted JSON and source path of the current file, plus whether a certificate
        /// has been made from it yet.
        /// </summary>
        internal class LoadedRecovery
        {
            public string Json { get; set; }

            public bool CertCreated { get; set; }
            
            public string Filename { get; set; }
        }

        /// <summary>
        /// Stays null until a file decrypts successfully, and MnuItem_Click refuses to run while it
        /// is null.
        /// </summary>
        internal LoadedRecovery Recovery;

        public CertificateRecovery()
        {
            InitializeComponent();

            var items = TVerifiedTemplate.GetList(0, true, false);
            // Ordinal ordering of ShortCode gives a stable, alphabetical menu, for example "EIC"
            // before "MWC".
            items.Sort((a, b) => a.ShortCode.CompareTo(b.ShortCode));
            foreach (var item in items)
            {
                var mnu = new MenuItem();
                mnu.Header = item.ShortCode;
                mnu.Click += MnuItem_Click;
                // The template travels in Tag so the shared click handler knows which one was
                // chosen.
                mnu.Tag = item;

                btnCreateType.Items.Add(mnu);
            }
        }

        private void MnuItem_Click(object sender, RoutedEventArgs e)
        {
            if (Recovery != null)
            {
                var doit = true;
                // This flag is reset only when a new file is loaded, so a second pick from the
                // same file triggers this prompt.
                if (Recovery.CertCreated)
                {
                    if (MessageBox.Show("This cert has been created already, would you like to do it again?", "Create", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        doit = false;
                    }
                }

                if (doit)
                {
                    if (sender is MenuItem mnu)
                    {
                        if (mnu.Tag is TVerifiedTemplate template)
                        {
                            // Fields are copied from the chosen template, while the certificate
                            // body is the recovered JSON, dated now.
                            var tcd = new TCertificateData
                            {
                                ShortCode = template.ShortCode,
                                SchemaGUID = template.SchemaGUID,
                                SchemaCreationVersion = template.SchemaVersion,
                                Description = template.Description,
                                BaseColourHex = template.BaseColourHex,
                                CertificateJson = Recovery.Json,
                                CertificateDate = System.DateTime.Now
                            };
                            tcd.Add();
                            // The flag is set right after Add, so any later click for this file
                            // asks for confirmation first.
                            Recovery.CertCreated = true;

                            // The certificate is opened by the ID read from tcd after Add, with
                            // status New.
                            App.ApplicationContainer.CertificateServices.OpenCertificate(tcd.ID, null, WelviMex.Controls_and_Objects.eCertStatus.New, null);
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show("Load a recovery file first");
            }
        }

        public void Open()
        {
            var openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "Encrypted Certificate Files (*.certrecovery)|*.certrecovery";
            if (openFileDialog1.ShowDialog() == true)
            {
                using (var sr = new System.IO.FileStream(openFileDialog1.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    byte[] encryptedData = new byte[sr.Length];
                    // The whole file is read into one buffer sized to the stream length.
                    sr.Read(encryptedData, 0, encryptedData.Length);

                    try
                    {
                        Mouse.OverrideCursor = Cursors.Wait;

                        // If decryption throws, the initializer never assigns Recovery, so any
                        // previously loaded file remains current.
                        Recovery = new LoadedRecovery
                        {
                            CertCreated = false,
                            Json = Garrora.CertificateBuilder.Core.CertificateCore.CertificateRecovery.GetDecrptedString(encryptedData),
                            Filename = openFileDialog1.FileName
                        };
                        tbFilename.Text = Recovery.Filename;
                        // AppendText adds to the existing text, so JSON from a later file follows
                        // that of earlier ones.
                        tbMap.AppendText(Recovery.Json);
                    }

                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                        // The finally block still runs on this return, so the wait cursor is
                        // always cleared.
                        return;
                    }
                    finally
                    {
                        Mouse.OverrideCursor = null;
                    }
                }
            }
        }

        private void BtnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            Open();
        }
    }
}
