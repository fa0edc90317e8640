using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using Garrora.Data.X;
using Garrora.Data_Classes.X.Interfaces;
using Garrora.Search;

namespace WelviMex.Views
{
    /// <summary>
    /// The main window's certificates tab: the certificate list, filled with the database's
    /// certificates (templates left out) each time the list asks for a refresh.
    /// </summary>
    public class CertificateMain : UserControl, IHasRefreshRequest
    {
        public CertificateListControl CertificateList { get; private set; }

        public CertificateMain()
        {
            CertificateList = new CertificateListControl();
            CertificateList.OnRefreshRequest += RefreshRequest;
            Content = CertificateList;
        }

        public void RefreshRequest()
        {
            TSearchCriteriaGroup grp = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            grp.Items.Add(new TSearchCriteriaItem("Is Template|(bool)|CertificateData|IsTemplate", eSearchOperator.EQUALS, false));

            var grid = CertificateList.GC_CertificateList;
            List<string> fieldNames = grid.Columns.Where(c => c.Visible && !string.IsNullOrEmpty(c.FieldName)).Select(c => c.FieldName).ToList();
            grid.ItemsSource = new List<IXCertificateData>(new XCertificateData().GetList<XCertificateData>(fieldNames, grp));
        }

        public void HighlightCertificate(int certID)
        {
            CertificateList.HighlightCertificate(certID);
        }
    }
}
