using System;
using System.Runtime.Serialization;

namespace Core.Exceptions
{
  /// <summary>
  ///   Generic DEvelopers exception. Something somewhere has been messed
  ///   up. This should never be seen by an end user.
  /// </summary>
  [Serializable]
  public class GarroraDeveloperException : RootException
  {
    /// <summary>
    /// Constructs the exception with no arguments.
    /// </summary>
    public GarroraDeveloperException()
    {
    }


    /// <summary>
    /// Constructs the exception with a message.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    public GarroraDeveloperException(string message) : base(message)
    {
    }


    /// <summary>
    /// Constructs the exception with a message and another exception.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="inner">Exception to associate with the Exception.</param>
    public GarroraDeveloperException(string message, Exception inner) : base(message, inner)
    {
    }


    /// <summary>
    /// Constructs the exception with serialization arguments.
    /// </summary>
    /// <param name="info">Serialization info.</param>
    /// <param name="context">Streaming context info.</param>
    protected GarroraDeveloperException(SerializationInfo info, StreamingContext context)
    {
    }
  }
}
