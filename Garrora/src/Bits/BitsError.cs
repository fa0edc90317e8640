namespace Garrora.Bits
{
  using System;
  using System.Runtime.InteropServices;
  using System.Runtime.InteropServices.ComTypes;
  using System.Threading;

  /// <summary>
  /// Describes an error that occurs during the processing of a BITS job.
  /// </summary>
  public class BitsError
  {
    private IBackgroundCopyError error;

    private BitsJob job;

    /// <summary>
    /// The job is used only to publish COM failures. Only the error is checked for null.
    /// </summary>
    internal BitsError(BitsJob job, IBackgroundCopyError error)
    {
      if (error == null)
      {
        throw new ArgumentNullException("IBackgroundCopyError");
      }

      this.error = error;
      this.job = job;
    }

    /// <summary>
    /// Gets a human-readable description of the error.
    /// </summary>
    public string Description
    {
      get
      {
        string description = string.Empty;
        try
        {
          // Asks BITS for text in the current UI language. An LCID is never negative, so the
          // conversion to UInt32 cannot overflow.
          this.error.GetErrorDescription(Convert.ToUInt32(Thread.CurrentThread.CurrentUICulture.LCID), out description);
        }
        catch (COMException e)
        {
          // COM failures are published through the job instead of thrown, and the getter then
          // returns an empty string.
          this.job.PublishException(e);
        }

        return description;
      }
    }

    /// <summary>
    /// Gets a human-readable description of what BITS was doing when the error occurred.
    /// </summary>
    public string ContextDescription
    {
      get
      {
        string description = string.Empty;

        try
        {
          this.error.GetErrorContextDescription(Convert.ToUInt32(Thread.CurrentThread.CurrentUICulture.LCID), out description);
        }
        catch (COMException e)
        {
          this.job.PublishException(e);
        }

        return description;
      }
    }

    /// <summary>
    /// Gets the error's protocol (see “About BITS Errors”).
    /// </summary>
    public string Protocol
    {
      get
      {
        string protocol = string.Empty;

        try
        {
          this.error.GetProtocol(out protocol);
        }
        catch (COMException e)
        {
          this.job.PublishException(e);
        }

        return protocol;
      }
    }

    /// <summary>
    /// Gets the error's associated BITS file object.
    /// </summary>
    public BitsFile File
    {
      get
      {
        try
        {
          IBackgroundCopyFile ifile;
          this.error.GetFile(out ifile);
          // Each read wraps the file in a new BitsFile.
          return new BitsFile(this.job, ifile);
        }
        catch (COMException e)
        {
          this.job.PublishException(e);
        }

        return null;
      }
    }

    /// <summary>
    /// Gets the context in which the error occurred.
    /// </summary>
    public ErrorContext ErrorContext
    {
      get
      {
        try
        {
          BG_ERROR_CONTEXT bgErrorContext;
          int errorCode;
          this.error.GetError(out bgErrorContext, out errorCode);

          // Relies on ErrorContext sharing BG_ERROR_CONTEXT's numbering.
          return (ErrorContext) bgErrorContext;
        }
        catch (COMException e)
        {
          this.job.PublishException(e);
        }

        return ErrorContext.UnknownError;
      }
    }

    /// <summary>
    /// Gets the error code.
    /// </summary>
    public int ErrorCode
    {
      get
      {
        BG_ERROR_CONTEXT bgErrorContext;
        // Stays 0 when the call fails.
        int errorCode = 0;

        try
        {
          this.error.GetError(out bgErrorContext, out errorCode);
          return errorCode;
        }
        catch (COMException e)
        {
          this.job.PublishException(e);
        }

        return errorCode;
      }
    }
  }
}
