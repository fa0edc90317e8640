using System;
using System.Runtime.Serialization;

namespace Core.Exceptions
{
  /// <summary>
  /// Thrown when a data object is changed or saved after it was disposed.
  /// </summary>
  [Serializable]
  public class AttemptingToUseDisposedObject : RootException
  {

    /// <summary>
    /// Constructs the exception with no arguments.
    /// </summary>
    public AttemptingToUseDisposedObject()
    {
    }


    /// <summary>
    /// Constructs the exception with a message.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    public AttemptingToUseDisposedObject(string message) : base(message)
    {
    }


    /// <summary>
    /// Constructs the exception with a message and another exception.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="inner">Exception to associate with the Exception.</param>
    public AttemptingToUseDisposedObject(string message, Exception inner) : base(message, inner)
    {
    }


    /// <summary>
    /// Constructs the exception with serialization arguments.
    /// </summary>
    /// <param name="info">Serialization info.</param>
    /// <param name="context">Streaming context info.</param>
    protected AttemptingToUseDisposedObject(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
