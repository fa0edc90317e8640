using System;
using System.Runtime.Serialization;

namespace Core.Exceptions
{
  /// <summary>
  /// This class inherits from Exception, so it can be used in exception handling.
  /// </summary>
  [Serializable]
  public class GarroraGeneralException : RootException
  {
    /// <summary>
    /// Stays zero unless an error-number constructor is used, so an unset number looks the same as
    /// an explicit zero.
    /// </summary>
    public int ErrorNumber;


    /// <summary>
    /// Constructs the exception with no arguments.
    /// </summary>
    public GarroraGeneralException()
    {
    }


    /// <summary>
    /// Constructs the exception with a message.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    public GarroraGeneralException(string message) : base(message)
    {
    }


    /// <summary>
    /// Constructs the exception with a message and another exception.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="inner">Exception to associate with the Exception.</param>
    public GarroraGeneralException(string message, Exception inner) : base(message, inner)
    {
    }


    /// <summary>
    /// Constructs the exception with a message and other parameters.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="erorrNumber">The error number to be placed in the ErrorNumber field.</param>
    /// <param name="inner">Exception to associate with the Exception.</param>
    public GarroraGeneralException(string message, int erorrNumber, Exception inner) : base(message, inner)
    {
      // The parameter name erorrNumber is part of the signature for named arguments; renaming it
      // breaks callers that pass it by name.
      ErrorNumber = erorrNumber;
    }


    /// <summary>
    /// Constructs the exception with a message and other parameters.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="erorrNumber">The error number to be placed in the ErrorNumber field.</param>
    public GarroraGeneralException(string message, int erorrNumber)
      : base(message)
    {
      // Same assignment as the overload taking an inner exception; keep both in step if
      // ErrorNumber handling changes.
      ErrorNumber = erorrNumber;
    }


    /// <summary>
    /// Constructs the exception with serialization arguments.
    /// </summary>
    /// <param name="info">Serialization info.</param>
    /// <param name="context">Streaming context info.</param>
    protected GarroraGeneralException(SerializationInfo info, StreamingContext context)
    {
    }
  }
}
