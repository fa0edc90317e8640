namespace WelviMex.Utilities.ProgressBar
{
    /// <summary>
    /// A piece of work that a progress window runs on a background thread. Run does the work and
    /// raises OnTaskComplete with its report on that thread; PostCompleteAction is what the
    /// window's Open button does afterwards.
    /// </summary>
    public abstract class ProgressTaskBase
    {
        public delegate void OnTaskCompleteHandler(object sender, ProgressReport report);
        public event OnTaskCompleteHandler OnTaskComplete;

        public delegate void OnProgressChangedHandler(object sender, string message, string title);
        public event OnProgressChangedHandler OnProgressChanged;

        public ProgressReport Report { get; protected set; }

        public ProgressReport Run()
        {
            Report = new ProgressReport();
            DoWork(Report);
            OnTaskComplete?.Invoke(this, Report);
            return Report;
        }

        protected abstract void DoWork(ProgressReport report);

        public abstract void PostCompleteAction();

        protected void ReportProgress(string message, string title)
        {
            OnProgressChanged?.Invoke(this, message, title);
        }
    }
}
