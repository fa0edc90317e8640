using Garrora.Data;
using WelviMex.Views.QSMode;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace WelviMex.Controls_and_Objects.Models
{
    /// <summary>
    /// The starting number of each certificate type, as the set-up's numbering page edits them:
    /// saved as starting-number rows, then sent to the cloud number service, which carries on from
    /// them. The callbacks run on the thread that made the model.
    /// </summary>
    public class CertNumberingModel : INotifyPropertyChanged
    {
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        private ObservableCollection<CertificateStartingNumbersContainer> _StartingNumbers;
        private string _UploadStatus;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<CertificateStartingNumbersContainer> StartingNumbers
        {
            get { return _StartingNumbers; }
            private set { _StartingNumbers = value; OnPropertyChanged(nameof(StartingNumbers)); }
        }

        /// <summary>
        /// The last progress or error message of the upload.
        /// </summary>
        public string UploadStatus
        {
            get { return _UploadStatus; }
            set { _UploadStatus = value; OnPropertyChanged(nameof(UploadStatus)); }
        }

        /// <summary>
        /// Reads the starting number of every certificate type in the background.
        /// </summary>
        public void Load(Action onLoaded)
        {
            Task.Run(() =>
            {
                try
                {
                    StartingNumbers = new ObservableCollection<CertificateStartingNumbersContainer>(CertificateStartingNumbersContainer.GetStartingNumbers());
                }
                catch (Exception ex)
                {
                    StartingNumbers = new ObservableCollection<CertificateStartingNumbersContainer>();
                    UploadStatus = ex.Message;
                }
                dispatcher.Invoke(onLoaded);
            });
        }

        /// <summary>
        /// Stores the changed starting numbers and uploads the unused ones; onComplete gets whether
        /// the service took them.
        /// </summary>
        public void Save(Action<bool> onComplete)
        {
            var containers = StartingNumbers?.ToList() ?? new List<CertificateStartingNumbersContainer>();
            Task.Run(() =>
            {
                bool? result = null;
                try
                {
                    var startNumbers = new List<TCertificateNumber>();
                    foreach (var container in containers)
                    {
                        container.SaveSetNumbers();
                        startNumbers.AddRange(TCertificateNumber.GetUnusedForType(container.SchemaGUID).Where(n => n.IsStartingNumber));
                    }

                    var uploader = new CertificateNumberUploader(dispatcher);
                    uploader.OnProgressChanged += (message, state, log) => UploadStatus = message;
                    uploader.OnComplete += success => result = success;
                    uploader.UploadStartingNumber(startNumbers);
                    // The uploader raises no completion when the product file or the service's answer is missing.
                    if (result == null)
                        UploadStatus = "The starting numbers could not be sent to the number service";
                }
                catch (Exception ex)
                {
                    UploadStatus = ex.Message;
                }
                dispatcher.Invoke(() => onComplete?.Invoke(result == true));
            });
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
