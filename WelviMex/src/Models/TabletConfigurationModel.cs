/*
 * Holds three lists of XContactSync rows for one engineer contact: rows pointing at addresses, at
 * certificates and at certificate templates. GetSyncs does every read. It always asks for the
 * foreign table, grouping, foreign ID and contact ID plus the display fields a caller passes, and
 * it filters on the engineer's ID and one foreign table. Certificates and templates come from the
 * same kind of certificate-table query, split on CertficateIsTemplate. The constructor loads all
 * three lists and Init reloads them, while the Remove methods drop a row from a list in memory
 * only.
 */
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Data.X.XGetters;
using Garrora.Search;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace WelviMex.Models
{
    /// <summary>
    /// What the tablet configuration tab shows for one engineer: the sync rows of the sites,
    /// the certificates and the certificate templates that go to the engineer's tablet.
    /// </summary>
    public class TabletConfigurationModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Each list is replaced whole by its load method, and the property setters raise the
        /// change notification that bindings need in order to see the new collection.
        /// </summary>
        private ObservableCollection<XContactSync> _SiteAddresses = new ObservableCollection<XContactSync>();
        private ObservableCollection<XContactSync> _Ceritficates = new ObservableCollection<XContactSync>();
        private ObservableCollection<XContactSync> _CeritficateTemplates = new ObservableCollection<XContactSync>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set once by the constructor; its ID filters every read, so it has to be non-null before
        /// Init runs.
        /// </summary>
        public TContact Engineer { get; private set; }

        public ObservableCollection<XContactSync> SiteAddresses
        {
            get { return _SiteAddresses; }
            private set { _SiteAddresses = value; OnPropertyChanged(nameof(SiteAddresses)); }
        }

        public ObservableCollection<XContactSync> Ceritficates
        {
            get { return _Ceritficates; }
            private set { _Ceritficates = value; OnPropertyChanged(nameof(Ceritficates)); }
        }

        public ObservableCollection<XContactSync> CeritficateTemplates
        {
            get { return _CeritficateTemplates; }
            private set { _CeritficateTemplates = value; OnPropertyChanged(nameof(CeritficateTemplates)); }
        }

        public TabletConfigurationModel(TContact engineer)
        {
            Engineer = engineer;
            Init();
        }

        /// <summary>
        /// Reads all three lists again.
        /// </summary>
        public void Init()
        {
            // The three loads do not depend on each other. Certificates and templates each run
            // their own query of the certificate table.
            LoadSiteAddresses();
            LoadCertificatesContactSync();
            LoadTemplateCertfificateContactSyncs();
        }

        public void LoadSiteAddresses()
        {
            XContactSync p = new XContactSync();
            // Sites are the engineer's sync rows for the address table, read with the display
            // name, address description and one-line address.
            SiteAddresses = new ObservableCollection<XContactSync>(GetSyncs(TAddress.DatabaseTableName, new List<string>
            {
                XBase.GetPropertyName(() => p.DisplayName),
                XBase.GetPropertyName(() => p.AddressDescription),
                XBase.GetPropertyName(() => p.AddressOneLine)
            }));
        }

        public void LoadCertificatesContactSync()
        {
            // Any row whose template flag is anything but true lands here, so this list and the
            // templates list split the certificate rows, each row going to exactly one of them.
            Ceritficates = new ObservableCollection<XContactSync>(GetCertificateSyncs().FindAll(c => c.CertficateIsTemplate != true));
        }

        public void LoadTemplateCertfificateContactSyncs()
        {
            // Only rows whose flag is exactly true count as templates.
            CeritficateTemplates = new ObservableCollection<XContactSync>(GetCertificateSyncs().FindAll(c => c.CertficateIsTemplate == true));
        }

        public void RemoveSiteByID(int id)
        {
            RemoveByID(SiteAddresses, id);
        }

        public void RemoveCertByID(int id)
        {
            RemoveByID(Ceritficates, id);
        }

        public void RemoveTemplateByID(int id)
        {
            RemoveByID(CeritficateTemplates, id);
        }

        /// <summary>
        /// Removes the first row with that ID from the bound list; an ID that is not found is
        /// ignored, and nothing is written to the database here.
        /// </summary>
        private static void RemoveByID(ObservableCollection<XContactSync> list, int id)
        {
            XContactSync item = list.FirstOrDefault(o => o.ID == id);
            if (item != null)
            {
                list.Remove(item);
            }
        }

        /// <summary>
        /// Both certificate lists read these display fields, whether or not a row turns out to be a
        /// template.
        /// </summary>
        private List<XContactSync> GetCertificateSyncs()
        {
            XContactSync p = new XContactSync();
            return GetSyncs(TCertificateData.DatabaseTableName, new List<string>
            {
                XBase.GetPropertyName(() => p.CertficateIsTemplate),
                XBase.GetPropertyName(() => p.CertificateTemplateName),
                XBase.GetPropertyName(() => p.CertificateReference),
                XBase.GetPropertyName(() => p.CertificateClient),
                XBase.GetPropertyName(() => p.CertificateDate)
            });
        }

        /// <summary>
        /// The engineer's sync rows of the table, with the given display fields as well.
        /// </summary>
        private List<XContactSync> GetSyncs(string foreignTable, List<string> displayFields)
        {
            XContactSync p = new XContactSync();
            // These four key fields are read for every list, whatever display fields the caller
            // adds.
            List<string> fields = new List<string>
            {
                XBase.GetPropertyName(() => p.ForeignTable),
                XBase.GetPropertyName(() => p.ForeignGrouping),
                XBase.GetPropertyName(() => p.ForeignID),
                XBase.GetPropertyName(() => p.ContactID)
            };
            fields.AddRange(displayFields);

            TSearchCriteriaGroup criteria = new TSearchCriteriaGroup();
            // The criteria hold the engineer's contact ID and the foreign table name, for example
            // TAddress.DatabaseTableName for the sites list.
            criteria.Items.Add(new TSearchCriteriaItem("Contact|(int)|ContactSync|ContactID|STAFF_MEMBERS_DROPDOWN", eSearchOperator.EQUALS, Engineer.ID));
            criteria.Items.Add(new TSearchCriteriaItem("ContactSync|(string)|ContactSync|ForeignTable", eSearchOperator.EQUALS, foreignTable));

            return XContactSyncGetters.GetXContactSyncs(fields, criteria);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
