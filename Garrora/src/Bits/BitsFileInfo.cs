namespace Garrora.Bits
{
  using System.Runtime.InteropServices.ComTypes;

  /// <summary>
  /// Specifies information about a file that is to be downloaded or uploaded.
  /// </summary>
  public class BitsFileInfo
  {
    /// <summary>
    /// Wraps a structure received from BITS.
    /// </summary>
    internal BitsFileInfo(BG_FILE_INFO fileInfo)
    {
      this.fileInfo = fileInfo;
    }

    private BG_FILE_INFO fileInfo;

    /// <summary>
    /// Initializes a new instance of the BitsFileInfo class using the specified remote and local filenames.
    /// </summary>
    public BitsFileInfo(string remoteName, string localName)
    {
      // Names are not validated. Null or empty values are passed on as given.
      this.fileInfo = new BG_FILE_INFO();
      this.fileInfo.RemoteName = remoteName;
      this.fileInfo.LocalName = localName;
    }

    /// <summary>
    /// Gets the remote (server) filename.
    /// </summary>
    public string RemoteName
    {
      get
      {
        return this.fileInfo.RemoteName;
      }
    }

    /// <summary>
    /// Gets the local (client) filename.
    /// </summary>
    public string LocalName
    {
      get
      {
        return this.fileInfo.LocalName;
      }
    }

    /// <summary>
    /// Gets a BG_FILE_INFO data structure defined by the BITS API.
    /// </summary>
    internal BG_FILE_INFO _BG_FILE_INFO
    {
      // Internal so the interop structure stays out of the public API.
      get
      {
        return this.fileInfo;
      }
    }
  }
}
