/*
 * Wraps a certificate-number record so it can be bound and observed, exposing its fields read-only
 * and raising PropertyChanged when the wrapped record is swapped.
 */
using System.ComponentModel;

namespace WelviMex.Models
{
    public class XCertificateNumberWrapper : INotifyPropertyChanged, Garrora.Interfaces.IIsCertificateNumber
    {
        private Garrora.Data.X.XCertificateNumber _CertificateNumberX;

        public Garrora.Data.X.XCertificateNumber CertificateNumberX
        {
            get { return _CertificateNumberX; }
            set
            {
                _CertificateNumberX = value;              
                // Only "CertificateNumberX" is named in the notification; the delegating
                // properties below raise no notification of their own.
                OnPropertyChanged("CertificateNumberX");
            }
        }


        /// <summary>
        /// Each of these reads through to the current wrapped record on every access, so a null
        /// record makes them throw NullReferenceException.
        /// </summary>
        public int ID { get => CertificateNumberX.ID; }
        public string SchemaGUID { get => CertificateNumberX.SchemaGUID; }
        public string Description { get => CertificateNumberX.TemplateDescription; }
        public string ShortCode { get => CertificateNumberX.TemplatePrefix; }
        public string BaseColourHex { get => CertificateNumberX.TemplateBaseColourHex; }
        public string CreatedFromOrderNumber { get => CertificateNumberX.CreatedFromOrderNumber; }
        public bool Used { get => CertificateNumberX.Used; }
        public int Number { get => CertificateNumberX.Number; }

        public XCertificateNumberWrapper(Garrora.Data.X.XCertificateNumber x)
        {
            CertificateNumberX = x;
        }

        /// <summary>
        /// For example, ID 5, Number 12 and Used false give "ID - 5, Number - 12, User - False".
        /// </summary>
        public override string ToString() => $"ID - {ID}, Number - {Number}, User - {Used}";


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When no name is passed, CallerMemberName supplies the calling member's name; with no
        /// subscribers the null-conditional call does nothing.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
