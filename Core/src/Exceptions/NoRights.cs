using System;
using System.Runtime.Serialization;

namespace Core.Exceptions
{
  /// <summary>
  /// Thrown when the current user lacks the privilege an action needs.
  /// </summary>
  [Serializable]
  public class NoRights : RootException
  {

    /// <summary>
    /// Constructs the exception with no arguments.
    /// </summary>
    public NoRights()
    {
    }


    /// <summary>
    /// Constructs the exception with a message.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    public NoRights(string message) : base(message)
    {
    }


    /// <summary>
    /// Constructs the exception with a message and another exception.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="inner">Exception to associate with the Exception.</param>
    public NoRights(string message, Exception inner) : base(message, inner)
    {
    }


    /// <summary>
    /// Constructs the exception with serialization arguments.
    /// </summary>
    /// <param name="info">Serialization info.</param>
    /// <param name="context">Streaming context info.</param>
    protected NoRights(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
