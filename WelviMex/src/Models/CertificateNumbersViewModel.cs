/*
 * Lists certificate numbers read through XCertificateNumber. They are narrowed by a FilterModel of
 * four filters and, when one is given, by a schema GUID. The constructor builds the filters.
 * LoadNumbers records the extra grid fields and may preset the order reference and template short
 * code filters, and OpenFilter and ClearFilter change the filters. Each of these then calls
 * Reload, which queries, sorts, wraps and replaces CertificateNumbers and then raises
 * OnNumbersLoaded. In apply mode the used filter is set back to Unused after every reset.
 */
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Interfaces;
using Garrora.Search;
using WelviMex.Controls_and_Objects.Models;
using WelviMex.Views.Filter;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace WelviMex.Models
{
    /// <summary>
    /// The certificate numbers list: the numbers of the pool that the filters (number range, order
    /// reference, used or not, template short code) let through. In apply mode only unused
    /// numbers are listed, for the certificate that gets one.
    /// </summary>
    public class CertificateNumbersViewModel : INotifyPropertyChanged
    {
        public delegate void NumbersLoadedHandler();

        /// <summary>
        /// Raised at the end of each Reload, when CertificateNumbers already holds the new list.
        /// </summary>
        public event NumbersLoadedHandler OnNumbersLoaded;
        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<IIsCertificateNumber> _CertificateNumbers = new ObservableCollection<IIsCertificateNumber>();
        private IIsCertificateNumber _SelectedNumber;
        private List<string> _Fields = new List<string>();

        public bool ApplyNumberMode { get; private set; }

        public string SchemaGUID { get; private set; }

        public FilterModel Filters { get; private set; }

        /// <summary>
        /// Reload replaces this collection rather than editing it, so the setter's change
        /// notification is what makes bindings show the new rows.
        /// </summary>
        public ObservableCollection<IIsCertificateNumber> CertificateNumbers
        {
            get { return _CertificateNumbers; }
            private set { _CertificateNumbers = value; OnPropertyChanged(nameof(CertificateNumbers)); }
        }

        public IIsCertificateNumber SelectedNumber
        {
            get { return _SelectedNumber; }
            set { _SelectedNumber = value; OnPropertyChanged(nameof(SelectedNumber)); }
        }

        public int RowCount
        {
            get { return CertificateNumbers.Count; }
        }

        public CertificateNumbersViewModel(bool isApplyNumberMode, bool supportsCustomNumbers, string schemaGUID)
        {
            ApplyNumberMode = isApplyNumberMode;
            SchemaGUID = schemaGUID;

            Filters = new FilterModel("CertificateNumbers");
            Filters.AddFilter(new CertificateNumberFilter());
            Filters.AddFilter(new CertificateNumberOrderRefFilter());
            Filters.AddFilter(new CertificateNumberUsedFilter());
            Filters.AddFilter(new CertificateNumberPrefixFilter(TVerifiedTemplate.GetList()));
            // Reset runs after all four filters are added so each starts from its default; the
            // apply-mode default is set after it, in the same order ClearFilter uses.
            Filters.Reset();

            if (ApplyNumberMode)
            {
                // Only a number not used yet can be applied.
                Filters.SetFilterDefault<CertificateNumberUsedFilter>("Type", "Unused");
            }
        }

        /// <summary>
        /// Reads the numbers again; a given order reference or template short code sets its filter.
        /// </summary>
        public void LoadNumbers(List<string> fields, string orderRef, string prefix)
        {
            // A null field list counts as none, so Reload then reads only its fixed fields.
            _Fields = fields ?? new List<string>();

            // An empty order reference or short code leaves that filter as it stands, including a
            // value that an earlier call set.
            if (!string.IsNullOrEmpty(orderRef))
            {
                Filters.SetFilterDefault<CertificateNumberOrderRefFilter>("OrderRef", orderRef);
            }
            if (!string.IsNullOrEmpty(prefix))
            {
                Filters.SetFilterDefault<CertificateNumberPrefixFilter>("Type", prefix);
            }

            Reload();
        }

        /// <summary>
        /// Opens the filters; applied filters reload the list.
        /// </summary>
        public void OpenFilter()
        {
            FilterWindow filter = new FilterWindow(Filters);
            // ShowDialog returns a nullable bool; only true reloads, so closing or cancelling the
            // window keeps the current list.
            if (filter.ShowDialog() == true)
            {
                Reload();
            }
        }

        public void ClearFilter()
        {
            Filters.Reset();
            // Reset brings back the plain defaults, so apply mode restores the Unused filter every
            // time and used numbers stay out of the list offered for applying.
            if (ApplyNumberMode)
            {
                Filters.SetFilterDefault<CertificateNumberUsedFilter>("Type", "Unused");
            }
            Reload();
        }

        private void Reload()
        {
            XCertificateNumber x = new XCertificateNumber();
            // The fixed fields are always read. A grid field is added only when XCertificateNumber
            // has a public property of that name and the field is not already listed, so columns
            // that belong to other types never reach this query.
            List<string> fields = new List<string>
            {
                XBase.GetPropertyName(() => x.Used),
                XBase.GetPropertyName(() => x.Number),
                XBase.GetPropertyName(() => x.SchemaGUID),
                XBase.GetPropertyName(() => x.CreatedFromOrderNumber),
                XBase.GetPropertyName(() => x.TemplatePrefix),
                XBase.GetPropertyName(() => x.TemplateDescription),
                XBase.GetPropertyName(() => x.TemplateBaseColourHex)
            };
            // The grid's fields that are number fields too.
            fields.AddRange(_Fields.Where(f => !fields.Contains(f) && typeof(XCertificateNumber).GetProperty(f) != null));

            // An AND of the filter group and the schema GUID item. With neither present,
            // Items.Count is 0 and null is passed instead of an empty group; for example, no
            // active filters and an empty SchemaGUID read every number.
            TSearchCriteriaGroup criteria = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            TSearchCriteriaGroup filterCriteria = Filters.SearchCriteria;
            if (filterCriteria != null)
            {
                criteria.Items.Add(filterCriteria);
            }
            if (!string.IsNullOrEmpty(SchemaGUID))
            {
                criteria.Items.Add(new TSearchCriteriaItem(TCertificateField.CertificateNumber.SchemaGUID, eSearchOperator.EQUALS, SchemaGUID));
            }

            List<XCertificateNumber> numbers = x.GetList<XCertificateNumber>(fields, criteria.Items.Count > 0 ? criteria : null, "", null);

            // Sorted in memory by Number, whatever order the read returned, and each row wrapped
            // so the list holds IIsCertificateNumber items.
            CertificateNumbers = new ObservableCollection<IIsCertificateNumber>(numbers.OrderBy(n => n.Number).Select(n => (IIsCertificateNumber)new XCertificateNumberWrapper(n)));

            OnNumbersLoaded?.Invoke();
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
