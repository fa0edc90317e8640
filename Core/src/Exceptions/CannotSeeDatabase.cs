using System;
using System.Runtime.Serialization;

namespace Core.Exceptions
{
  /// <summary>
  /// Thrown when the database cannot be reached; retry says whether the call may be tried again.
  /// </summary>
  [Serializable]
  public class CannotSeeDatabase : RootException
  {
    /// <summary>
    /// True when the failure looks passing (a dropped connection), so the caller may retry.
    /// </summary>
    public bool retry;


    /// <summary>
    /// Constructs the exception with no arguments.
    /// </summary>
    public CannotSeeDatabase()
    {
    }


    /// <summary>
    /// Constructs the exception with a message.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    public CannotSeeDatabase(string message) : base(message)
    {
    }


    /// <summary>
    /// Constructs the exception with a message and another exception.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="inner">Exception to associate with the Exception.</param>
    public CannotSeeDatabase(string message, Exception inner) : base(message, inner)
    {
    }


    /// <summary>
    /// Constructs the exception with a message, whether to retry, and the exception that failed.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="retry">Whether the caller may try again.</param>
    /// <param name="inner">Exception to associate with the Exception.</param>
    public CannotSeeDatabase(string message, bool retry, Exception inner) : base(message, inner)
    {
      this.retry = retry;
    }


    /// <summary>
    /// Constructs the exception with serialization arguments.
    /// </summary>
    /// <param name="info">Serialization info.</param>
    /// <param name="context">Streaming context info.</param>
    protected CannotSeeDatabase(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
