using System;

namespace Core.Exceptions
{
  /// <summary>
  /// Thrown when a lock on shared state is not had within its time limit.
  /// </summary>
  [Serializable]
  public class LockTimout : Exception
  {
    public LockTimout(string message) : base(message)
    {
    }
  }
}
