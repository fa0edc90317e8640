/*
 * Downloads one update package with Windows BITS, unzips any downloaded .zip into the download
 * folder, and blocks the caller until the job ends. Prepare cancels earlier jobs with the same
 * display name, creates the folder and builds the local file path. Begin runs Prepare if needed,
 * creates and resumes the job, then polls a flag every 500 ms. A one-second timer reports the
 * transfer percentage through OnJobUpdate. The BITS manager's transferred and error notifications
 * finish the job, raise OnJobComplete or OnJobError, and set the flag that ends the wait.
 */
using Garrora.Bits;
using Garrora.Data;
using Garrora.Utilities;
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Threading;
using Garrora;
using static Garrora.TConst;

namespace WelviMex.Views.LiveUpdate
{
    class UpdateDownloader
    {
        #region - Class Variables
        public delegate void OnJobUpdateHandler(float percent, string message);
        public delegate void OnJobCompleteHandler();
        public delegate void OnJobErrorHandler();

        /// <summary>
        /// Raised from the timer callback on a thread-pool thread and from the BITS manager's
        /// notification handlers.
        /// </summary>
        public event OnJobUpdateHandler OnJobUpdate = null;
        public event OnJobCompleteHandler OnJobComplete = null;
        public event OnJobErrorHandler OnJobError = null;

        private Timer progressTimer = null;

        private string UpdateFile { get; set; }
        private string UnzippDirectory { get; set; }
        private string DownloadLocation { get; set; }
        private string LocalFilename { get; set; }
        private const string JOB_NAME = "CERTIFICATION_UPDATE";
        public BitsJob DownloadJob = null;

        private bool _prepared = false;

        /// <summary>
        /// The download folder and the unzip folder are the same path. Passing false for
        /// reportProgress means the timer is never created, so no percentage updates are sent.
        /// </summary>
        public UpdateDownloader(string updateFile, string local, bool reportProgress = true)
        {
            this.reportProgress = reportProgress;
            this.UpdateFile = updateFile;
            this.DownloadLocation = local;
            this.UnzippDirectory = local;
        }

        /// <summary>
        /// Recurses to the root first, so parent folders are created before their children; levels
        /// that already exist are left alone.
        /// </summary>
        private void CreateDirectory(DirectoryInfo dirInfo)
        {
            if (dirInfo.Parent != null)
            {
                CreateDirectory(dirInfo.Parent);
            }
            if (!dirInfo.Exists)
            {
                dirInfo.Create();
            }
        }
        #endregion

        #region - Public Functions
        /// <summary>
        /// Cancels earlier jobs named JOB_NAME first, so a leftover job from an interrupted update
        /// does not remain alongside the new one. LocalFilename is plain concatenation, so
        /// DownloadLocation must end with a separator: C:\Updates\ plus a URL whose last segment is
        /// cert.zip gives C:\Updates\cert.zip.
        /// </summary>
        public void Prepare()
        {
            DeleteAllActiveBITSJobs();

            if (!Directory.Exists(DownloadLocation))
            {
                DirectoryInfo directory = new DirectoryInfo(DownloadLocation);
                CreateDirectory(directory);
            }

            LocalFilename = DownloadLocation + Path.GetFileName(UpdateFile);

            _prepared = true;
        }
        #endregion

        #region - Private Functions

        private TimerCallback progresstimerCallback = null;

        /// <summary>
        /// Timer callback that receives the job as its state. While transferring, it reports bytes
        /// transferred over bytes total as a percentage, so 2,500,000 of 10,000,000 gives 25.
        /// Nothing is sent while the total is still 0, which avoids dividing by an unknown size. In
        /// the Transferred state it sends 100 with "Complete".
        /// </summary>
        private void ProgressCallback(Object o)
        {
            BitsJob job = (BitsJob)o;
            if (job != null)
            {
                JobState state = job.State;
                
                if (OnJobUpdate != null)
                {
                    if (state == JobState.Transferring)
                    {
                        if (job.Progress.BytesTotal > 0)
                        {
                            float percent = (float)job.Progress.BytesTransferred / (float)job.Progress.BytesTotal * 100;
                            OnJobUpdate(percent, "Downloading");
                        }
                    }

                    else if (state == JobState.Transferred)
                    {
                        if (OnJobUpdate != null) OnJobUpdate(100, "Complete");
                    }
                }
            }
        }

        /// <summary>
        /// Blocks until the transferred or error handler sets JobFinished, checking every 500 ms.
        /// The timer is created disabled (due time and period of -1) and then started at once with
        /// a one-second period. A BITSError while creating or starting the job stops the timer and
        /// raises OnJobError, and Begin returns without waiting.
        /// </summary>
        public void Begin()
        {
            if (!_prepared)
            {
                Prepare();
            }

            try
            {

                BitsManager bitsManager = new BitsManager();
                bitsManager.EnumJobs();


                DownloadJob = bitsManager.CreateJob(JOB_NAME, JobType.Download);

                if (reportProgress)
                {
                    progresstimerCallback = new TimerCallback(ProgressCallback);
                    progressTimer = new Timer(progresstimerCallback, DownloadJob, -1, -1);
                    ProgressStart();
                }

                bitsManager.OnJobTransferred += bitsManager_JobTransferredEvent;

                bitsManager.OnJobError += bitsManager_JobErrorEvent;

                DownloadJob.AddFile(UpdateFile, LocalFilename);
                DownloadJob.EnumFiles();
                // BITS creates jobs suspended, so the transfer only starts on Resume.
                DownloadJob.Resume();

                while (!JobFinished) //somewhat elegantish way to wait for download to complete before returning to caller.
                {
                    Thread.Sleep(500);
                }

            }
            catch (BITSError)
            {
                ProgressStop();
                if (OnJobError != null)
                {
                    OnJobError();
                }
            }

        }
        private bool reportProgress = true;

        private void ProgressStop()
        {
            if (this.reportProgress && this.progressTimer != null)
            {
                progressTimer.Change(-1, -1);
            }
        }

        private void ProgressStart()
        {
            if (this.reportProgress && this.progressTimer != null)
            {
                progressTimer.Change(0, 1000);
            }
        }

        /// <summary>
        /// Cancels only jobs whose display name matches JOB_NAME and leaves other BITS jobs on the
        /// machine alone. Errors are swallowed and show only as a false return.
        /// </summary>
        private bool DeleteAllActiveBITSJobs()
        {
            bool OK = true;
            try
            {
                BitsManager bitsManager = new BitsManager();
                bitsManager.EnumJobs();

                foreach (BitsJob nextJob in bitsManager.Jobs.Values)
                {
                    if (nextJob.DisplayName != JOB_NAME) continue;
                    Console.WriteLine("cancelling {0}", nextJob.DisplayName);

                    nextJob.EnumFiles();
                    nextJob.Cancel();
                }
            }
            catch (BITSError)
            {
                OK = false;
            }
            catch (Exception exc)
            {
                Console.WriteLine("EXCEPTION: {0} in DeleteAllJobs", exc.Message);
                OK = false;
            }

            return OK;
        }

        private bool JobFinished = false;

        /// <summary>
        /// Acts only when the job is in the Transferred state. Complete must be called before the
        /// downloaded files are usable under their local names, so unzipping comes after it. Unzip
        /// failures and exceptions are only written to the audit log: the finally block still
        /// raises OnJobComplete and sets JobFinished, so the caller sees a finished download either
        /// way.
        /// </summary>
        private void bitsManager_JobTransferredEvent(Object sender, NotificationEventArgs e)
        {
            if (e.Job.State == JobState.Transferred)
            {
                ProgressStop();

                e.Job.EnumFiles();   //needed to get local file name.
                e.Job.Complete();

                string filestr = "";
                foreach (BitsFile bitsFile in e.Job.Files)
                {
                    filestr += bitsFile.LocalName + " ";
                }

                TAudit.Write(TConst.AuditType.Update, string.Format("About to unzip update ({0} file(s), {1})", e.Job.Files.Count, filestr));
                try
                {
                    if (OnJobUpdate != null)
                    {
                        OnJobUpdate(100, "Processing Files...Please wait.");
                    }
                    foreach (BitsFile file in e.Job.Files)
                    {
                        // The extension check is case-insensitive, so .ZIP also matches; other
                        // files stay as downloaded.
                        if (Path.GetExtension(file.LocalName).ToLower() == ".zip")
                        {
                            TAudit.Write(TConst.AuditType.Update, string.Format("Will unzip update {0} to {1}", file.LocalName, UnzippDirectory));

                            // Created Zipped Workspace
                            try
                            {
                                var zipper = new Zipper();
                                if (!zipper.Unzip(file.LocalName, UnzippDirectory, true))
                                {
                                    TAudit.Write(TConst.AuditType.Update, string.Format("unzip error: {0}", zipper.UnzipError)); ;
                                }
                                else
                                {
                                    TAudit.Write(TConst.AuditType.Update, string.Format("Files unzipped")); ;
                                }

                            }
                            catch (Exception exc)
                            {
                                TAudit.Write(TConst.AuditType.Update, string.Format("Error: {0}", exc.Message.ToString()));
                            }
                        }
                    }
                }
                finally
                {
                    if (OnJobComplete != null)
                    {
                        OnJobComplete();
                    }
                    JobFinished = true;
                }
            }

        }

        /// <summary>
        /// Cancels the failed job, raises OnJobError and releases the wait loop in Begin.
        /// </summary>
        private void bitsManager_JobErrorEvent(Object sender, ErrorNotificationEventArgs e)
        {
            e.Job.EnumFiles();
            e.Job.Cancel();

            if (OnJobError != null)
            {
                OnJobError();
            }
            JobFinished = true;
        }
        #endregion
    }
}
