using System;
using System.Runtime.Serialization;

namespace Core.Exceptions
{
  /// <summary>
  /// Thrown when the current database is switched while a long task (audit or draft clean) runs on it.
  /// </summary>
  [Serializable]
  public class DatabaseChanged : RootException
  {

    /// <summary>
    /// Constructs the exception with no arguments.
    /// </summary>
    public DatabaseChanged()
    {
    }


    /// <summary>
    /// Constructs the exception with a message.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    public DatabaseChanged(string message) : base(message)
    {
    }


    /// <summary>
    /// Constructs the exception with a message and another exception.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="inner">Exception to associate with the Exception.</param>
    public DatabaseChanged(string message, Exception inner) : base(message, inner)
    {
    }


    /// <summary>
    /// Constructs the exception with serialization arguments.
    /// </summary>
    /// <param name="info">Serialization info.</param>
    /// <param name="context">Streaming context info.</param>
    protected DatabaseChanged(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
