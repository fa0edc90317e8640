using System;
using System.Runtime.Serialization;

namespace Core.Exceptions
{
  /// <summary>
  /// This class inherits from Exception, so it can be used in exception handling.
  /// </summary>
  [Serializable]
  public class GarroraValidationException : RootException
  {
    /// <summary>
    /// Constructs the exception with no arguments.
    /// </summary>
    public GarroraValidationException()
    {
    }


    /// <summary>
    /// Constructs the exception with a message.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    public GarroraValidationException(string message) : base(message)
    {
    }


    /// <summary>
    /// Constructs the exception with a message and another exception.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="inner">Exception to associate with the Exception.</param>
    public GarroraValidationException(string message, Exception inner) : base(message, inner)
    {
    }


    /// <summary>
    /// Constructs the exception with serialization arguments.
    /// </summary>
    /// <param name="info">Serialization info.</param>
    /// <param name="context">Streaming context info.</param>
    protected GarroraValidationException(SerializationInfo info, StreamingContext context)
    {
    }
  }
}
