using System;
using System.Runtime.Serialization;

namespace Core.Exceptions
{
  /// <summary>
  /// Thrown when the configuration file or a connection named in it cannot be read or found.
  /// </summary>
  [Serializable]
  public class ConfigException : RootException
  {

    /// <summary>
    /// Constructs the exception with no arguments.
    /// </summary>
    public ConfigException()
    {
    }


    /// <summary>
    /// Constructs the exception with a message.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    public ConfigException(string message) : base(message)
    {
    }


    /// <summary>
    /// Constructs the exception with a message and another exception.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="inner">Exception to associate with the Exception.</param>
    public ConfigException(string message, Exception inner) : base(message, inner)
    {
    }


    /// <summary>
    /// Constructs the exception with serialization arguments.
    /// </summary>
    /// <param name="info">Serialization info.</param>
    /// <param name="context">Streaming context info.</param>
    protected ConfigException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
