using System;
using System.ComponentModel;

namespace WelviMex.Utilities.ProgressBar
{
    /// <summary>
    /// What a progress window shows (title, status line, step count) and the task it runs. The
    /// task runs on a background worker; OnTaskComplete is raised on the thread that started it.
    /// </summary>
    public class ProgressBarModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public delegate void OnTaskCompleteHandler(object sender, ProgressCompleteeventArgs e);
        public event OnTaskCompleteHandler OnTaskComplete;

        private string _Title;
        private string _CurrentStatus;
        private int _Value;

        public ProgressTaskBase ProgressTask { get; set; }

        public BackgroundWorker bkWorker { get; private set; }

        /// <summary>
        /// Handed to the task, which reports the number of steps done; the value lands in Value on
        /// the thread that made the model.
        /// </summary>
        public IProgress<int> Progress { get; private set; }

        public int Maximum { get; private set; }

        public string Title
        {
            get { return _Title; }
            set { _Title = value; RaisePropertyChanged(nameof(Title)); }
        }

        public string CurrentStatus
        {
            get { return _CurrentStatus; }
            set { _CurrentStatus = value; RaisePropertyChanged(nameof(CurrentStatus)); }
        }

        public int Value
        {
            get { return _Value; }
            set { _Value = value; RaisePropertyChanged(nameof(Value)); }
        }

        public ProgressBarModel(string title, int steps)
        {
            Title = title;
            Maximum = steps;
            Progress = new Progress<int>(done => Value = done);
        }

        public void RunBackgroundWorker()
        {
            bkWorker = new BackgroundWorker();
            bkWorker.DoWork += (sender, e) => e.Result = ProgressTask.Run();
            bkWorker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    throw e.Error;
                }
                OnTaskComplete?.Invoke(this, new ProgressCompleteeventArgs(e.Result as ProgressReport));
            };
            bkWorker.RunWorkerAsync();
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
