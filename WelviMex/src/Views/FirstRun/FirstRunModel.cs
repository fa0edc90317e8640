using System.ComponentModel;

namespace WelviMex.Views.FirstRun
{
    /// <summary>
    /// The answers of the first-run wizard's question pages: whether to download the verified
    /// certificate templates, and (device mode) whether to sync the device with the office. A sync
    /// page whose answer is no is skipped.
    /// </summary>
    public class FirstRunModel : INotifyPropertyChanged
    {
        private bool _VerifiedTemplateSync = true;
        private bool _DeviceSync = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool VerifiedTemplateSync
        {
            get { return _VerifiedTemplateSync; }
            set { _VerifiedTemplateSync = value; OnPropertyChanged(nameof(VerifiedTemplateSync)); }
        }

        public bool DeviceSync
        {
            get { return _DeviceSync; }
            set { _DeviceSync = value; OnPropertyChanged(nameof(DeviceSync)); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
