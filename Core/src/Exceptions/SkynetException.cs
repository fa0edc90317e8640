using System;
using System.Runtime.Serialization;

namespace Core.Exceptions
{
  /// <summary>
  /// Thrown when a Skynet (Garrora Cloud) call or sync fails; ExceptionType says why.
  /// </summary>
  [Serializable]
  public class SkynetException : RootException
  {
    /// <summary>
    /// Why the call failed.
    /// </summary>
    public eSkynetError ExceptionType = eSkynetError.General;


    /// <summary>
    /// Constructs the exception with no arguments.
    /// </summary>
    public SkynetException()
    {
    }


    /// <summary>
    /// Constructs the exception with a message.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    public SkynetException(string message) : base(message)
    {
    }


    /// <summary>
    /// Constructs the exception with a message and another exception.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="inner">Exception to associate with the Exception.</param>
    public SkynetException(string message, Exception inner) : base(message, inner)
    {
    }


    /// <summary>
    /// Constructs the exception with the error it stands for and a message.
    /// </summary>
    /// <param name="exceptionType">Why the call failed.</param>
    /// <param name="message">Message to associate with the exception.</param>
    public SkynetException(eSkynetError exceptionType, string message) : base(message)
    {
      ExceptionType = exceptionType;
    }


    /// <summary>
    /// Constructs the exception with the error it stands for, a message and another exception.
    /// </summary>
    /// <param name="exceptionType">Why the call failed.</param>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="inner">Exception to associate with the Exception.</param>
    public SkynetException(eSkynetError exceptionType, string message, Exception inner) : base(message, inner)
    {
      ExceptionType = exceptionType;
    }


    /// <summary>
    /// Constructs the exception with serialization arguments.
    /// </summary>
    /// <param name="info">Serialization info.</param>
    /// <param name="context">Streaming context info.</param>
    protected SkynetException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
