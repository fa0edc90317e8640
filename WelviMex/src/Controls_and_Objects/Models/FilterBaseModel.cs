using Garrora.Search;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;

namespace WelviMex.Controls_and_Objects.Models
{
    /// <summary>
    /// One filter of a FilterModel: it describes itself, gives its search criteria and resets to
    /// its defaults. The filters are saved with their FilterModel as XML, so each kind is named
    /// here for the serializer.
    /// </summary>
    [XmlInclude(typeof(CertificateContractorRefFilter))]
    [XmlInclude(typeof(CertificateNumberFilter))]
    [XmlInclude(typeof(CertificateNumberOrderRefFilter))]
    [XmlInclude(typeof(CertificateNumberPrefixFilter))]
    [XmlInclude(typeof(CertificateNumberUsedFilter))]
    [XmlInclude(typeof(DateRangeFilter))]
    [XmlInclude(typeof(TemplateCategoryFilter))]
    [XmlInclude(typeof(TypeCertificateFilter))]
    [XmlInclude(typeof(UsedCertificateFilter))]
    [XmlInclude(typeof(VoidCompleteCertificateFilter))]
    public abstract class FilterBaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Whether the filter has an editor in the filter panel and is reset with it.
        /// </summary>
        public bool IsDisplayed { get; set; } = true;

        public abstract string FilterDescription { get; }

        public abstract TSearchCriteriaGroup GetGarroraSearchGroup();

        public abstract void Reset();

        /// <summary>
        /// Sets the named property of the filter to the value.
        /// </summary>
        public void SetDefaultItem(string propertyName, object value)
        {
            PropertyInfo property = GetType().GetProperty(propertyName);
            if (property != null && property.CanWrite)
            {
                property.SetValue(this, value, null);
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
