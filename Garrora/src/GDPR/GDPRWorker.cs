/*
 * Runs one GDPR process on a BackgroundWorker thread and relays its outcome. Start creates a fresh
 * WorkerData and passes it with the process in a WorkerArg; Abort sets the flag in that shared
 * object, which Run checks before each item. DoWork passes the Progress, Aborted and Done
 * delegates straight to Run. Those handlers therefore run on the worker thread rather than through
 * BackgroundWorker's progress or completion events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Garrora.GDPR
{
    public class GDPRWorkerProgressEventArgs : EventArgs
    {
        public int Position { get; private set; }
        public GDPRWorkerProgressEventArgs(int pos)
        {
            Position = pos;
        }
    }
    public class GDPRWorkerDoneEventArgs : EventArgs
    {
        public List<ProcessLogItem> Log { get; private set; }
        public GDPRWorkerDoneEventArgs(List<ProcessLogItem> log)
        {
            Log = log;
        }
    }
    public class GDPRWorkerAbortedEventArgs : EventArgs
    {
        public List<ProcessLogItem> Log { get; private set; }
        public GDPRWorkerAbortedEventArgs(List<ProcessLogItem> log)
        {
            Log = log;
        }
    }


    public class WorkerData
    {
        /// <summary>
        /// Written by the caller's thread and read by the worker loop; once set it stays set for
        /// that run.
        /// </summary>
        public bool Abort { get; set; }
    }

    public class WorkerArg
    {
        public GDPRProcessBase Process { get; private set; }
        public WorkerData Data { get; private set; }
        public WorkerArg(GDPRProcessBase process, WorkerData data)
        {
            Process = process;
            Data = data;
        }
    }

    public class GDPRWorker
    {
        private BackgroundWorker bw;
        private WorkerData data;

        public event GDPRWorkerProgressEventHandler Progress;
        public delegate void GDPRWorkerProgressEventHandler(object sender, GDPRWorkerProgressEventArgs e);

        public event GDPRWorkerAbortedEventHandler Aborted;
        public delegate void GDPRWorkerAbortedEventHandler(object sender, GDPRWorkerAbortedEventArgs e);

        public event GDPRWorkerDoneEventHandler Done;
        public delegate void GDPRWorkerDoneEventHandler(object sender, GDPRWorkerDoneEventArgs e);

        public void Start(GDPRProcessBase process)
        {
            // A new flag object per Start keeps an earlier Abort from stopping the next run.
            data = new WorkerData();

            bw = new BackgroundWorker();
            bw.DoWork += bw_DoWork;
            bw.ProgressChanged += bw_ProgressChanged;
            bw.RunWorkerCompleted += bw_RunWorkerCompleted;
            bw.RunWorkerAsync(new WorkerArg(process, data));
        }
        public void Abort()
        {
            // Must follow Start, since data is null until then and this would throw.
            data.Abort = true;
        }
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (Progress != null)
            {
                Progress(this, new GDPRWorkerProgressEventArgs(0));
            }
        }
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // If the argument is not a WorkerArg or holds no process, nothing runs and no event
            // fires.
            if (e.Argument is WorkerArg)
            {
                WorkerArg arg = (WorkerArg)e.Argument;
                if (arg.Process != null)
                {
                    // The event delegates are read when DoWork starts, so handlers added after
                    // that point are not called for this run.
                    arg.Process.Run(Progress, Aborted, Done, arg.Data);
                }
            }
        }
    }
}
