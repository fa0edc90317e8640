/*
 * Dialog window whose OK button closes it with a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Garrora;
using Garrora.Data;
using DevExpress.Xpf.Grid;

namespace WelviMex.Views.Signatures
{
    /// <summary>
    /// Row object for the shared-with-me grid; the constructor fetches, once per row, the
    /// SignatureToUser link between contact c and the logged-in contact.
    /// </summary>
    public class SharedContactContainer
    {
        public TContact Contact { get; private set; }
        public String ContactName => this.Contact.FullNameWithoutSalutation;
        private int CurrentLoggedInContactID { get; set; }
        private TLinker Linker { get; set; }

        public SharedContactContainer(TContact c, int currentLoggedInContactID)
        {
            this.Contact = c;
            this.CurrentLoggedInContactID = currentLoggedInContactID;
            Linker = TLinker.GetLinker(TContact.DatabaseTableName, c.ID, TContact.DatabaseTableName, currentLoggedInContactID, TLinker.eLinkReason.SignatureToUser);
        }

        /// <summary>
        /// Removes only the stored link; the caller also drops the row from
        /// Model.SharedWithMeContacts.
        /// </summary>
        public void DeleteLinker()
        {
            Linker.Delete();
        }
    }

    /// <summary>
    /// Interaction logic for SignatureSetupWindow.xaml
    /// </summary>
    public partial class SignatureSetupWindow : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        public SignatureSetupModel Model { get; set; }
        public SignatureSetupWindow()
        {
            InitializeComponent();
            // Pad operations below go through Model.SignaturePadInstance rather than icSignature
            // directly.
            Model = new SignatureSetupModel(icSignature);
            this.DataContext = Model;
            // The designer has no data to load.
            if (!App.IsDesignMode)
                TryLoaDImage();
            // An invalid setup leaves the whole signature panel disabled, so nothing can be edited
            // or saved from it.
            if (!Model.isSetupValid)
                pnlSignature.IsEnabled = false;
        }

        private void TryLoaDImage()
        {
            // A missing record or a record without data leaves the pad blank.
            if (Model.UserSignature != null && Model.UserSignature.SignatureData != null)
                Model.SignaturePadInstance.LoadSignature(Model.UserSignature.SignatureData);
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            Model.SignaturePadInstance.Clear();
            Model.HasSignatureChanged = true;
        }

        private void GarroraDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            Save(true);
        }

        /// <summary>
        /// The old record is deleted and a new one is added for the current user's contact before
        /// its data is set, so each save replaces the stored row. If the pad returns no bitmap,
        /// nothing is deleted and the flag stays set, so a later Close tries again. notifySave only
        /// controls the confirmation box.
        /// </summary>
        private void Save(bool notifySave)
        {
            if (Model.HasSignatureChanged)
            {
                var data = Model.SignaturePadInstance.GetBitmap();
                if (data != null)
                {
                    if (Model.UserSignature != null)
                        Model.UserSignature.Delete();

                    Model.UserSignature = new TSignature();
                    Model.UserSignature.ForeignTable = TContact.DatabaseTableName;
                    Model.UserSignature.ForeignID = TContext.Current.UserInfo.User.ContactID;
                    Model.UserSignature.Add();

                    Model.UserSignature.SignatureData = data;
                    Model.UserSignature.Update();

                    if (notifySave)
                        MessageBox.Show("Signature has been saved", "Saved", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    // Cleared only after a successful write, so the edit stays pending otherwise.
                    Model.HasSignatureChanged = false;
                }
                else
                {
                    MessageBox.Show("Could not save signature, data could not be read from the signature pad", "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter= "Portable Network Graphic(*.png)|*.png";
            bool? result = dialog.ShowDialog();

            // Process open file dialog box results 
            if (result == true)
            {
                var png = System.IO.File.ReadAllBytes(dialog.FileName);
                Model.SignaturePadInstance.LoadSignature(png);
                // Marks the loaded image for writing on OK or Close.
                Model.HasSignatureChanged = true;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Close saves without a message; Cancel closes without saving.
            Save(false);
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void icSignature_OnSignatureChanged()
        {
            Model.HasSignatureChanged = true;
        }

        private void btnReleaseShare_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult confirmation;
            if (GC_SharedWithMe.SelectedItems.Count == 1)
                confirmation = MessageBox.Show($"Remove access to shared signature? \nTo restore access owner would need to share again.", "Remove shared signature?", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            else
                confirmation = MessageBox.Show($"Remove access to shared signatures? \nTo restore access owners would need to share again.", "Remove shared signature?", MessageBoxButton.OKCancel, MessageBoxImage.Warning);

            if (confirmation == MessageBoxResult.OK)
            {
                // Descending order keeps handles valid while rows are removed: with handles 2 and
                // 5, removing 5 first leaves 2 on the same row.
                var rhs = new List<int>(GC_SharedWithMe.GetSelectedRowHandles().OrderByDescending(i => i));
                for (int i = 0; i < rhs.Count; i++)
                {
                    int rh = rhs[i];
                    var sc = GC_SharedWithMe.GetRow(rh) as SharedContactContainer;
                    // Rows that are not SharedContactContainer are skipped.
                    if (sc != null)
                    {
                        sc.DeleteLinker();
                        Model.SharedWithMeContacts.Remove(sc);
                    }
                }
            }
        }

        private void GC_SharedWithMe_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            // Release is enabled only while one or more rows are selected.
            if (GC_SharedWithMe.SelectedItems.Count > 0)
                btnReleaseShare.IsEnabled = true;
            else
                btnReleaseShare.IsEnabled = false;
        }
    }
}
