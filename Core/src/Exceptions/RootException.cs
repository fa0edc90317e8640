using System;
using System.Runtime.Serialization;

namespace Core.Exceptions
{
  /// <summary>
  /// The common base of the suite's own exceptions, so a handler can catch them all at once.
  /// </summary>
  [Serializable]
  public class RootException : Exception
  {
    /// <summary>
    /// Constructs the exception with no arguments.
    /// </summary>
    public RootException()
    {
    }


    /// <summary>
    /// Constructs the exception with a message.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    public RootException(string message) : base(message)
    {
    }


    /// <summary>
    /// Constructs the exception with a message and another exception.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="inner">Exception to associate with the Exception.</param>
    public RootException(string message, Exception inner) : base(message, inner)
    {
    }


    /// <summary>
    /// Constructs the exception with serialization arguments.
    /// </summary>
    /// <param name="info">Serialization info.</param>
    /// <param name="context">Streaming context info.</param>
    protected RootException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
