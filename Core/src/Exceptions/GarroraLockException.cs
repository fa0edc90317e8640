using System;
using System.Runtime.Serialization;

namespace Core.Exceptions
{
  /// <summary>
  /// This class inherits from Exception, so it can be used in Exception handling.
  /// </summary>
  [Serializable]
  public class GarroraLockException : Exception
  {
    /// <summary>
    /// number to indentify the exception.
    /// </summary>
    public eLockExceptionType ErrorNumber;


    /// <summary>
    /// extra data about the lock.
    /// </summary>
    public int Data1;

    /// <summary>
    /// extra data about the lock.
    /// </summary>
    public int Data2;

    /// <summary>
    /// extra data about the lock.
    /// </summary>
    public int Data3;

    /// <summary>
    /// Leaves Data3 at zero and Message at the framework default; use a message overload when text
    /// is needed.
    /// </summary>
    public GarroraLockException(eLockExceptionType errorNumber, int data1, int data2)
    {
      ErrorNumber = errorNumber;
      Data1       = data1;
      Data2       = data2;
    }


    /// <summary>
    /// Chains to the three-argument constructor first, so ErrorNumber, Data1 and Data2 are set
    /// before Data3.
    /// </summary>
    public GarroraLockException(eLockExceptionType errorNumber,
                             int data1, int data2, int data3)
      : this(errorNumber, data1, data2)
    {
      Data3 = data3;
    }


    /// <summary>
    /// Repeats the assignments instead of chaining, because a constructor can call base(message) or
    /// this(...), not both.
    /// </summary>
    public GarroraLockException(eLockExceptionType errorNumber,
                             string message, int data1,
                             int data2)
      : base(message)
    {
      ErrorNumber = errorNumber;
      Data1       = data1;
      Data2       = data2;
    }


    /// <summary>
    /// Only Data3 is set here; every other field comes from the chained constructor.
    /// </summary>
    public GarroraLockException(eLockExceptionType errorNumber,
                             string message, int data1,
                             int data2, int data3)
      : this(errorNumber, message, data1, data2)
    {
      Data3 = data3;
    }


    /// <summary>
    /// Constructs the exception with no arguments.
    /// </summary>
    public GarroraLockException()
    {
    }


    /// <summary>
    /// Constructs the exception with a message.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    public GarroraLockException(string message) : base(message)
    {
    }


    /// <summary>
    /// Constructs the exception with a message and another exception.
    /// </summary>
    /// <param name="message">Message to associate with the exception.</param>
    /// <param name="inner">Exception to associate with the Exception.</param>
    public GarroraLockException(string message, Exception inner) : base(message, inner)
    {
    }


    /// <summary>
    /// Constructs the exception with serialization arguments.
    /// </summary>
    /// <param name="info">Serialization info.</param>
    /// <param name="context">Streaming context info.</param>
    protected GarroraLockException(SerializationInfo info, StreamingContext context)
    {
    }
  }
}
