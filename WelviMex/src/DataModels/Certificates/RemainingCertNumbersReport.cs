using Garrora.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace WelviMex.DataModels.Certificates
{
    /// <summary>
    /// The certificate numbers left for each certificate type: one item per type, whose counts
    /// LoadNumbers reads from the number pool.
    /// </summary>
    public class RemainingCertNumbersReport : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _OrdersLoading = true;

        public List<RemainingCertNumbersReportItem> Items { get; private set; }

        public bool OrdersLoading
        {
            get { return _OrdersLoading; }
            set { _OrdersLoading = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OrdersLoading))); }
        }

        public RemainingCertNumbersReport()
        {
            Items = TVerifiedTemplate.GetList().Select(o => new RemainingCertNumbersReportItem(o)).ToList();
        }
    }

    /// <summary>
    /// One certificate type with how many of its numbers are still free and how many are used.
    /// </summary>
    public class RemainingCertNumbersReportItem
    {
        private readonly TVerifiedTemplate template;

        public string CertificateType { get { return template.ShortCodeAndDescription; } }
        public int Remaining { get; private set; }
        public int Used { get; private set; }
        public bool NumbersLoaded { get; private set; }

        public RemainingCertNumbersReportItem(TVerifiedTemplate template)
        {
            this.template = template;
        }

        public void LoadNumbers()
        {
            Remaining = TCertificateNumber.GetUnusedCountForType(template.SchemaGUID);
            Used = TCertificateNumber.GetUsedForType(template.SchemaGUID).Count;
            NumbersLoaded = true;
        }
    }
}
