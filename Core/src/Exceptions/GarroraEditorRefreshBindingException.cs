using System;

namespace Core.Exceptions
{
  /// <summary>
  ///   Thrown by an editor's lock handler when the record it shows changed or went away under
  ///   it, so the caller re-reads the record and binds the editor to it again.
  /// </summary>
  [Serializable]
  public class GarroraEditorRefreshBindingException : RootException
  {
    /// <summary>
    /// Constructs the exception with no arguments.
    /// </summary>
    public GarroraEditorRefreshBindingException()
    {
    }
  }
}
