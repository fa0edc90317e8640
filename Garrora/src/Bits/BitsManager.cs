/*
 * Downloads files within the process, using the shapes of the background copy file and error
 * interfaces. BitsManager creates jobs into a static queue shared by every manager in the process,
 * while each manager's Jobs holds the jobs it created or took over in EnumJobs. A job reports
 * transfers and errors back through whichever manager last claimed it. A job takes files while
 * suspended; Resume downloads them one after another on a background thread into part files, and
 * Complete then renames each part file to its local name. Failures are wrapped as TransferError
 * objects that answer the same queries as the error interface.
 */
namespace Garrora.Bits
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Net;
  using System.Runtime.InteropServices;
  using System.Threading;

  /// <summary>
  /// Where an error arose; numbered as BG_ERROR_CONTEXT, so one casts to the other.
  /// </summary>
  public enum ErrorContext
  {
    None = 0,
    UnknownError = 1,
    GeneralQueueManager = 2,
    QueueManagerNotification = 3,
    LocalFile = 4,
    RemoteFile = 5,
    GeneralTransport = 6
  }

  public enum JobState
  {
    Queued,
    Connecting,
    Transferring,
    Suspended,
    Error,
    TransientError,
    Transferred,
    Acknowledged,
    Cancelled
  }

  public enum JobType
  {
    /// <summary>
    /// CreateJob accepts only Download; the other two kinds are refused.
    /// </summary>
    Download,
    Upload,
    UploadReply
  }

  /// <summary>
  /// A file of a job as the transfer queue reports it.
  /// </summary>
  internal interface IBackgroundCopyFile
  {
    /// <summary>
    /// TransferFile implements this interface and answers both names from its own fields.
    /// </summary>
    void GetRemoteName(out string name);
    void GetLocalName(out string name);
  }

  /// <summary>
  /// The error a job stopped on, as the transfer queue reports it.
  /// </summary>
  internal interface IBackgroundCopyError
  {
    /// <summary>
    /// The code is the HResult of the exception that stopped the job, and the context tells whether
    /// the local or the remote side failed.
    /// </summary>
    void GetError(out BG_ERROR_CONTEXT context, out int code);
    void GetFile(out IBackgroundCopyFile file);
    void GetErrorDescription(uint languageId, out string description);
    void GetErrorContextDescription(uint languageId, out string description);
    void GetProtocol(out string protocol);
  }

  /// <summary>
  /// Thrown when the transfer queue refuses a request.
  /// </summary>
  public class BITSError : Exception
  {
    public BITSError(string message, Exception inner) : base(message, inner)
    {
    }
  }

  public class NotificationEventArgs : EventArgs
  {
    public BitsJob Job { get; internal set; }
  }

  public class ErrorNotificationEventArgs : NotificationEventArgs
  {
    public BitsError Error { get; internal set; }
  }

  public class BitsJobProgress
  {
    public ulong BytesTotal { get; internal set; }
    public ulong BytesTransferred { get; internal set; }
    public int FilesTotal { get; internal set; }
    public int FilesTransferred { get; internal set; }
  }

  /// <summary>
  /// One file of a job: where it comes from and where it lands.
  /// </summary>
  public class BitsFile
  {
    private readonly BitsJob job;
    private readonly IBackgroundCopyFile file;

    /// <summary>
    /// The job is kept alongside the file; the names are read from the file on every call, not
    /// copied.
    /// </summary>
    internal BitsFile(BitsJob job, IBackgroundCopyFile file)
    {
      this.job = job;
      this.file = file;
    }

    public string RemoteName
    {
      get
      {
        string name;
        this.file.GetRemoteName(out name);
        return name;
      }
    }

    public string LocalName
    {
      get
      {
        string name;
        this.file.GetLocalName(out name);
        return name;
      }
    }
  }

  /// <summary>
  /// The background transfer queue of this process. Jobs outlive the manager that made them, so
  /// a new manager's EnumJobs finds the jobs left by an earlier one.
  /// </summary>
  public class BitsManager
  {
    /// <summary>
    /// Static, so every manager in the process sees the same jobs; it is locked for every change
    /// and every walk of it.
    /// </summary>
    private static readonly Dictionary<Guid, BitsJob> queue = new Dictionary<Guid, BitsJob>();

    public Dictionary<Guid, BitsJob> Jobs { get; private set; } = new Dictionary<Guid, BitsJob>();

    public event EventHandler<NotificationEventArgs> OnJobTransferred;

    public event EventHandler<ErrorNotificationEventArgs> OnJobError;

    /// <summary>
    /// Raised when reading a job's details fails; the reader gets an empty value instead.
    /// </summary>
    public event EventHandler<Exception> OnInterfaceError;

    /// <summary>
    /// Refreshes Jobs from the queue, leaving out cancelled and acknowledged jobs.
    /// </summary>
    public void EnumJobs()
    {
      lock (queue)
      {
        Jobs = new Dictionary<Guid, BitsJob>();
        foreach (BitsJob job in queue.Values)
        {
          if (job.State != JobState.Cancelled && job.State != JobState.Acknowledged)
          {
            // Claiming a job here moves its notifications to this manager, away from the one that
            // made it.
            job.Manager = this;
            Jobs.Add(job.JobId, job);
          }
        }
      }
    }

    public BitsJob CreateJob(string displayName, JobType jobType)
    {
      // Non-download jobs throw before any job is made or queued.
      if (jobType != JobType.Download)
      {
        throw new BITSError("Only download jobs are supported", null);
      }

      BitsJob job = new BitsJob(this, displayName, jobType);
      lock (queue)
      {
        // Added to both the shared queue and this manager's own Jobs under one lock, so EnumJobs
        // on another thread cannot see one without the other.
        queue.Add(job.JobId, job);
        Jobs.Add(job.JobId, job);
      }
      return job;
    }

    internal void NotifyTransferred(BitsJob job)
    {
      OnJobTransferred?.Invoke(this, new NotificationEventArgs() { Job = job });
    }

    internal void NotifyError(BitsJob job, BitsError error)
    {
      OnJobError?.Invoke(this, new ErrorNotificationEventArgs() { Job = job, Error = error });
    }

    internal void NotifyInterfaceError(Exception e)
    {
      OnInterfaceError?.Invoke(this, e);
    }
  }

  /// <summary>
  /// A download of one or more files. Resume starts it on a background thread; each file is
  /// written beside its local name and only takes that name when Complete is called.
  /// </summary>
  public class BitsJob
  {
    private const string PartSuffix = ".bitspart";

    private readonly List<TransferFile> added = new List<TransferFile>();
    private Thread worker;
    private volatile bool cancelled;

    internal BitsJob(BitsManager manager, string displayName, JobType jobType)
    {
      Manager = manager;
      JobId = Guid.NewGuid();
      DisplayName = displayName;
      JobType = jobType;
      // A new job starts Suspended so files can be added before Resume.
      State = JobState.Suspended;
      Progress = new BitsJobProgress();
      Files = new List<BitsFile>();
    }

    internal BitsManager Manager { get; set; }

    public Guid JobId { get; private set; }

    public string DisplayName { get; private set; }

    public JobType JobType { get; private set; }

    public JobState State { get; private set; }

    public BitsJobProgress Progress { get; private set; }

    public List<BitsFile> Files { get; private set; }

    public void AddFile(string remoteName, string localName)
    {
      // Files are refused once the job has started, so the worker's copy of the list stays
      // complete.
      if (State != JobState.Suspended && State != JobState.Queued)
      {
        throw new BITSError("Files can only be added to a job that has not started", null);
      }
      lock (added)
      {
        added.Add(new TransferFile(remoteName, localName));
        // FilesTotal follows the number of files added, including any added again after a failure.
        Progress.FilesTotal = added.Count;
      }
    }

    /// <summary>
    /// Refreshes Files from the job's file list.
    /// </summary>
    public void EnumFiles()
    {
      lock (added)
      {
        // Builds a new list each time, so an earlier Files list does not change when files are
        // added.
        Files = added.ConvertAll(o => new BitsFile(this, o));
      }
    }

    public void Resume()
    {
      // Only a suspended or failed job starts; calling Resume on a running or finished job does
      // nothing, so no second worker is started.
      if (State == JobState.Suspended || State == JobState.Error || State == JobState.TransientError)
      {
        State = JobState.Queued;
        cancelled = false;
        // A background thread does not keep the process alive when the application exits
        // mid-download.
        worker = new Thread(Transfer) { IsBackground = true, Name = "BITS " + DisplayName };
        worker.Start();
      }
    }

    /// <summary>
    /// Stops the job and removes what it had written.
    /// </summary>
    public void Cancel()
    {
      // The flag is volatile so the worker sees it between chunks and between files and stops.
      cancelled = true;
      State = JobState.Cancelled;
      lock (added)
      {
        foreach (TransferFile f in added)
        {
          // Only part files are removed; files already under their local names are left alone.
          TryDelete(f.LocalName + PartSuffix);
        }
      }
    }

    /// <summary>
    /// Hands the transferred files over under their local names.
    /// </summary>
    public void Complete()
    {
      // Complete works only after every file has transferred.
      if (State != JobState.Transferred)
      {
        throw new BITSError("Only a transferred job can be completed", null);
      }
      lock (added)
      {
        foreach (TransferFile f in added)
        {
          // An existing file under the local name is removed first so the move can take its place.
          TryDelete(f.LocalName);
          File.Move(f.LocalName + PartSuffix, f.LocalName);
        }
      }
      State = JobState.Acknowledged;
    }

    internal void PublishException(COMException e)
    {
      Manager?.NotifyInterfaceError(e);
    }

    private void Transfer()
    {
      List<TransferFile> files;
      lock (added)
      {
        // The worker copies the list under the lock, so it walks a fixed snapshot.
        files = new List<TransferFile>(added);
      }

      State = JobState.Connecting;
      foreach (TransferFile f in files)
      {
        if (cancelled)
        {
          return;
        }
        try
        {
          WebRequest request = WebRequest.Create(f.RemoteName);
          using (WebResponse response = request.GetResponse())
          {
            // ContentLength is -1 when the server does not send a length, so such a file adds
            // nothing to BytesTotal.
            if (response.ContentLength > 0)
            {
              Progress.BytesTotal += (ulong)response.ContentLength;
            }
            State = JobState.Transferring;
            try
            {
              using (Stream input = response.GetResponseStream())
              using (FileStream output = File.Create(f.LocalName + PartSuffix))
              {
                // Reads in 81,920-byte chunks, so a 200,000-byte file arrives as 81,920, 81,920
                // and 36,160 bytes.
                byte[] buffer = new byte[81920];
                int read;
                while (!cancelled && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                  output.Write(buffer, 0, read);
                  Progress.BytesTransferred += (ulong)read;
                }
              }
            }
            catch (IOException ex)
            {
              // Failures while writing the part file are reported as local-file errors.
              Fail(f, BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_LOCAL_FILE, ex);
              return;
            }
          }
          // Counted once the file's response and streams have closed.
          Progress.FilesTransferred++;
        }
        catch (Exception ex)
        {
          // Any other failure, such as building the request or reading the response, is reported
          // as a remote-file error.
          Fail(f, BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_REMOTE_FILE, ex);
          return;
        }
      }

      // A cancelled job keeps its Cancelled state and raises no event.
      if (!cancelled)
      {
        State = JobState.Transferred;
        Manager?.NotifyTransferred(this);
      }
    }

    private void Fail(TransferFile file, BG_ERROR_CONTEXT context, Exception ex)
    {
      // A failure that follows Cancel is not reported, so the job stays Cancelled.
      if (cancelled)
      {
        return;
      }
      State = JobState.Error;
      Manager?.NotifyError(this, new BitsError(this, new TransferError(file, context, ex)));
    }

    private static void TryDelete(string path)
    {
      // Missing files are skipped, and an IOException while deleting is ignored, so the file stays
      // where it is.
      try
      {
        if (File.Exists(path))
        {
          File.Delete(path);
        }
      }
      catch (IOException)
      {
      }
    }

    private class TransferFile : IBackgroundCopyFile
    {
      internal TransferFile(string remoteName, string localName)
      {
        RemoteName = remoteName;
        LocalName = localName;
      }

      internal string RemoteName { get; private set; }

      internal string LocalName { get; private set; }

      public void GetRemoteName(out string name)
      {
        name = RemoteName;
      }

      public void GetLocalName(out string name)
      {
        name = LocalName;
      }
    }

    private class TransferError : IBackgroundCopyError
    {
      private readonly TransferFile file;
      private readonly BG_ERROR_CONTEXT context;
      private readonly Exception exception;

      internal TransferError(TransferFile file, BG_ERROR_CONTEXT context, Exception exception)
      {
        this.file = file;
        this.context = context;
        this.exception = exception;
      }

      public void GetError(out BG_ERROR_CONTEXT context, out int code)
      {
        context = this.context;
        code = this.exception.HResult;
      }

      public void GetFile(out IBackgroundCopyFile file)
      {
        file = this.file;
      }

      public void GetErrorDescription(uint languageId, out string description)
      {
        // Both descriptions ignore the language id and come from the exception and the failing
        // file.
        description = this.exception.Message;
      }

      public void GetErrorContextDescription(uint languageId, out string description)
      {
        description = this.context == BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_LOCAL_FILE
          ? "Writing the local file " + this.file.LocalName
          : "Reading the remote file " + this.file.RemoteName;
      }

      public void GetProtocol(out string protocol)
      {
        Uri uri;
        // The protocol is the URI scheme of the remote name, such as http, or empty when that name
        // is not an absolute URI.
        protocol = Uri.TryCreate(this.file.RemoteName, UriKind.Absolute, out uri) ? uri.Scheme : string.Empty;
      }
    }
  }
}
