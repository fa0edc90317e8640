using System;
using System.Runtime.Serialization;

namespace Core.Exceptions
{
  /// <summary>
  /// Thrown by the data layer when a database call fails; Error says why, Sql holds the statement
  /// that failed, or stays empty.
  /// </summary>
  [Serializable]
  public class DbException : RootException
  {
    /// <summary>
    /// Why the call failed.
    /// </summary>
    public Db.Errors Error = Db.Errors.Unknown;

    /// <summary>
    /// The statement that failed, empty when there is none.
    /// </summary>
    public string Sql = string.Empty;


    /// <summary>
    /// Constructs the exception with no arguments.
    /// </summary>
    public DbException()
    {
    }


    /// <summary>
    /// Constructs the exception with a message.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    public DbException(string message) : base(message)
    {
    }


    /// <summary>
    /// Constructs the exception with a message and another exception.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="inner">Exception to associate with the Exception.</param>
    public DbException(string message, Exception inner) : base(message, inner)
    {
    }


    /// <summary>
    /// Constructs the exception with a message and the error it stands for.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="error">Why the call failed.</param>
    public DbException(string message, Db.Errors error) : base(message)
    {
      Error = error;
    }


    /// <summary>
    /// Constructs the exception with a message, the failed statement and the error it stands for.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="sql">The statement that failed.</param>
    /// <param name="error">Why the call failed.</param>
    public DbException(string message, string sql, Db.Errors error) : this(message, error)
    {
      Sql = sql ?? string.Empty;
    }


    /// <summary>
    /// Constructs the exception with serialization arguments.
    /// </summary>
    /// <param name="info">Serialization info.</param>
    /// <param name="context">Streaming context info.</param>
    protected DbException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
