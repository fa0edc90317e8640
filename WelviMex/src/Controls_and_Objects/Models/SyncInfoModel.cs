using Garrora.Data;
using Garrora.Data_Classes.X.Interfaces;

namespace WelviMex.Controls_and_Objects.Models
{
    /// <summary>
    /// What the sync info window shows of a certificate: what identifies it and its sync
    /// identifier, with this database's GUID.
    /// </summary>
    public class SyncInfoModel
    {
        public class CertificateInfo
        {
            public int ID { get; set; }
            public string CertificateReference { get; set; }
            public string SyncGUID { get; set; }
        }

        public CertificateInfo Certificate { get; private set; }

        public string DatabaseGUID { get; private set; }

        public SyncInfoModel(IXCertificateData cert)
        {
            Certificate = new CertificateInfo { ID = cert.ID, CertificateReference = cert.CertificateReference, SyncGUID = cert.SyncGUID };
            DatabaseGUID = Garrora.Settings.System.Database_GUID;
        }

        public SyncInfoModel(TCertificateData cert)
        {
            Certificate = new CertificateInfo { ID = cert.ID, CertificateReference = cert.CertificateReference, SyncGUID = cert.SyncGUID };
            DatabaseGUID = Garrora.Settings.System.Database_GUID;
        }
    }
}
