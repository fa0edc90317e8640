using System;

namespace Core.Exceptions
{
  /// <summary>
  /// An exception the error window may keep from the user: one marked Hidden is not shown and
  /// does not count towards the session's error limit.
  /// </summary>
  [Serializable]
  public class HideableException : RootException
  {
    /// <summary>
    /// True when the error window should not show this exception.
    /// </summary>
    public bool Hidden { get; set; }
  }
}
