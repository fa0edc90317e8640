/*
 * Abstract base for a certificate setting. Subclasses report their kind through SettingsType. Only
 * DefaultValue raises PropertyChanged, so views bound to it refresh on that value alone; the other
 * properties are plain auto-properties.
 */
using Garrora.Data;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    public abstract class CertificateSettingBase : INotifyPropertyChanged
    {
        public abstract TAuxiliaryData.eAuxiliaryDataType SettingsType { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When propertyName is omitted, CallerMemberName fills it with the calling member's name;
        /// the DefaultValue setter passes the name explicitly instead.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Property { get; set; }
        public string GUID { get; set; }
        private string _DefaultValue;
        public string DefaultValue
        {
            get { return _DefaultValue; }
            set
            {
                _DefaultValue = value;
                OnPropertyChanged(nameof(DefaultValue));
            }
        }
        public string Description { get; set; }
        public string ValueType { get; set; }
        public int OrderIndex { get; set; }
    }

}
