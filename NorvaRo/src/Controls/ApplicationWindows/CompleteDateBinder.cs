/*
 * Exposes a TCertificateData's date, completion, template flag and short code for binding. Each
 * setter writes straight through to the wrapped certificate and then raises PropertyChanged.
 * Setter notifications pass the certificate as sender, while RaisePropertyChanged passes this
 * binder, so callers can announce changes made on the certificate directly, such as to the
 * read-only CertRef.
 */
using Garrora.Data;
using System;

namespace NorvaRo.Controls.ApplicationWindows
{
    public class CompleteDateBinder : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Every property reads and writes this certificate, and the binder keeps no copy of its
        /// values.
        /// </summary>
        private TCertificateData Cert { get; set; }

        public CompleteDateBinder(TCertificateData cert)
        {
            this.Cert = cert;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public DateTime? CertificateDate
        {
            get
            {
                return Cert.CertificateDate;
            }
            set
            {
                Cert.CertificateDate = value;
                // Copying the handler first means a subscriber removed after the null check cannot
                // leave a null delegate to invoke.
                var h = PropertyChanged;
                if (h != null) h(Cert, new System.ComponentModel.PropertyChangedEventArgs(nameof(CertificateDate)));
            }
        }

        /// <summary>
        /// Derived from Complete and has no setter; for example, Complete true gives false here.
        /// </summary>
        public bool CompleteEnabled
        {
            get { return !Cert.Complete; }
        }

        public bool Complete
        {
            get { return Cert.Complete; }
            set
            {
                Cert.Complete = value;
                var h = PropertyChanged;
                if (h != null)
                {
                    h(Cert, new System.ComponentModel.PropertyChangedEventArgs(nameof(Complete)));
                    // CompleteEnabled is computed from Complete, so bindings to it must be told to
                    // re-read it whenever Complete changes.
                    h(Cert, new System.ComponentModel.PropertyChangedEventArgs(nameof(CompleteEnabled)));
                }
            }
        }

        public bool IsTemplate
        {
            get { return Cert.IsTemplate; }
            set
            {
                Cert.IsTemplate = value;
                var h = PropertyChanged;
                if (h != null) h(Cert, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsTemplate)));
            }
        }

        public string ShortCode
        {
            get { return Cert.ShortCode; }
            set
            {
                Cert.ShortCode = value;
                var h = PropertyChanged;
                if (h != null) h(Cert, new System.ComponentModel.PropertyChangedEventArgs(nameof(ShortCode)));
            }
        }

        public string CertRef
        {
            get { return Cert.CertificateReference; }
        }

        public void RaisePropertyChanged(string property)
        {
            var h = PropertyChanged;
            if (h != null) h(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }
    }
}
