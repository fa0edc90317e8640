using System;
using System.Collections.Generic;
using Garrora.Data.X;
using Garrora.Data_Classes.X.Interfaces;
using Garrora.Search;

namespace WelviMex.Models
{
    /// <summary>
    /// The certificates the logged-in user works with (templates left out), shared by the
    /// certificates tab: read again after a log-in, an export or a refresh request.
    /// </summary>
    public class CertificateHistoryModel
    {
        public event Action Reloaded;

        public List<IXCertificateData> Certificates { get; private set; } = new List<IXCertificateData>();

        /// <summary>
        /// The fields read for each certificate (the list's visible columns).
        /// </summary>
        public List<string> FieldNames { get; set; } = new List<string>();

        public void Reload()
        {
            TSearchCriteriaGroup grp = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            grp.Items.Add(new TSearchCriteriaItem("Is Template|(bool)|CertificateData|IsTemplate", eSearchOperator.EQUALS, false));
            Certificates = new List<IXCertificateData>(new XCertificateData().GetList<XCertificateData>(FieldNames, grp));
            Reloaded?.Invoke();
        }
    }
}
