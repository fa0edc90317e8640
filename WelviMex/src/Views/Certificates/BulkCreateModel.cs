/*
 * Backs the bulk create window. The template list, the chosen template and the count are bindable
 * properties. CreateCerts copies the choice and creates certificates on a thread-pool task,
 * without opening them, and records each one in a list that Undo deletes from. The onComplete
 * callback runs on that pool thread, whether the loop finishes or throws.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace WelviMex.Views.Certificates
{
    /// <summary>
    /// The bulk create window: a certificate type and how many blank certificates of it to make.
    /// CreateCerts makes them off the UI thread without opening them; Undo deletes the ones the
    /// last run made.
    /// </summary>
    public class BulkCreateModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private TVerifiedTemplate _SelectedCert;
        private int _CreateCount = 1;
        /// <summary>
        /// Shared by the task and Undo. It holds only the last run's certificates because
        /// CreateCerts clears it before each run.
        /// </summary>
        private readonly List<TCertificateData> created = new List<TCertificateData>();

        public List<TVerifiedTemplate> CertTypes { get; private set; }

        public TVerifiedTemplate SelectedCert
        {
            get { return _SelectedCert; }
            set { _SelectedCert = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedCert))); }
        }

        public int CreateCount
        {
            get { return _CreateCount; }
            set { _CreateCount = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CreateCount))); }
        }

        public BulkCreateModel()
        {
            CertTypes = TVerifiedTemplate.GetList();
        }

        public void CreateCerts(Action onComplete)
        {
            // The template and count are copied now, so edits in the window during the run do not
            // change what is made.
            TVerifiedTemplate template = SelectedCert;
            int count = CreateCount;
            created.Clear();

            Task.Run(() =>
            {
                try
                {
                    // A count of zero or less creates nothing, but onComplete is still called.
                    for (int i = 0; i < count; i++)
                    {
                        TCertificateData certificate = App.ApplicationContainer.CertificateServices.CreateCertificate(template, openCertificate: false);
                        // A null result is not recorded, so Undo has nothing to delete for it.
                        if (certificate != null)
                            created.Add(certificate);
                    }
                }
                finally
                {
                    // The finally block makes sure the window hears the run ended, even when a
                    // creation throws partway; the certificates made before the throw stay
                    // recorded.
                    onComplete?.Invoke();
                }
            });
        }

        public void Undo()
        {
            // Deletes the certificates in the order they were made, then empties the list, so a
            // second Undo does nothing.
            foreach (TCertificateData certificate in created)
                certificate.Delete();
            created.Clear();
        }
    }
}
