/*
 * Stores one default connection choice per user as XML in a per-user data file.
 * GetDefaultConnection reads the stored list and returns its first record. When nothing can be
 * read, it writes an empty list and returns null. SetDefaultConnection first overwrites the stored
 * list with an empty one, then writes a new list holding only the given record. Where the file
 * lives depends on the assembly's build number: user app data is always written, and isolated
 * storage is also used when the build is 864. XmlString serializes the list under a root element
 * name chosen by the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Garrora.Data;
using System.IO;

namespace Garrora
{
    [Serializable]
    public class DefaultConnectionsList : IXmlSerializable
  {
    /// <summary>
    /// The same file name and root element are used for every read and write, in both storage
    /// locations, so files written here can be read back here.
    /// </summary>
    private const string FILE_NAME = "DefaultConnection.dat";
    private const string ROOT_NAME = "DefaultConnectionRoot";

    /// <summary>
    /// Only the first record in this list is ever returned by GetDefaultConnection.
    /// </summary>
    public List<DefaultConnectionRecord> DefaultConnections { get; set; }

    /// <summary>
    /// Starting with an empty list means a new instance serializes as an empty list rather than a
    /// missing one.
    /// </summary>
    public DefaultConnectionsList()
    {
      DefaultConnections = new List<DefaultConnectionRecord>();
    }
    static string DataFileName
    {
      get { return FILE_NAME; }
    }

    /// <summary>
    /// Return the Xml representation of this object
    /// </summary>
    /// <returns></returns>
    public string XmlString(string rootName)
    {
      // Any failure during serialization is written to the console and reported to the caller as
      // null instead of being thrown.
      try
      {
        XmlRootAttribute xRoot = new XmlRootAttribute();
        xRoot.ElementName = rootName;
        xRoot.IsNullable = true;

        MemoryStream ms = new MemoryStream();
        XmlSerializer xs = new XmlSerializer(typeof(DefaultConnectionsList), xRoot);
        // UTF8Encoding(false) writes no byte order mark, so the string decoded below does not
        // start with a BOM character.
        XmlTextWriter xwc = new XmlTextWriter(ms, new System.Text.UTF8Encoding(false));

        xs.Serialize(xwc, this);

        ms = (MemoryStream)xwc.BaseStream;

        return DefaultConnectionsList.UTF8ByteArrayToString(ms.ToArray());
      }
      catch (Exception err)
      {
        Console.WriteLine(err);
        return null;
      }
    }

    static String UTF8ByteArrayToString(Byte[] characters)
    {

      System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
      String constructedString = encoding.GetString(characters);
      return (constructedString);
    }

    /// <summary>
    /// Retrieve our default connection record. 
    /// </summary>
    public static DefaultConnectionRecord GetDefaultConnection()
    {
      DefaultConnectionRecord dcr = null;
      DefaultConnectionsList defaultConnectionsList = null;

            // The build number picks where the list is read from. A build below 864 reads nothing,
            // so the list stays null and the empty-list branch below runs.
            int RunningOn = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build;  // 864 = Garrora 4, 888 = Garrora 5, 891 = Garrora 5.1
                if (RunningOn == 864)
                    defaultConnectionsList = UserIsolatedStorage.ReadObject(DataFileName, ROOT_NAME, typeof(DefaultConnectionsList)) as DefaultConnectionsList;
                else if (RunningOn > 864)   // i.e. Garrora v5
                    defaultConnectionsList = UserAppData.ReadObject(DataFileName, ROOT_NAME, typeof(DefaultConnectionsList)) as DefaultConnectionsList;
      // The list is null when the read returns nothing or returns an object that is not a
      // DefaultConnectionsList, because the "as" cast yields null.
      if (defaultConnectionsList != null)
      {
        List<DefaultConnectionRecord> connections = defaultConnectionsList.DefaultConnections;
        if (connections.Count > 0)
        {
          dcr = connections[0];
        }
      }
      else
      {
                // An empty list is written so that later reads find a file. App data is written
                // for every build, isolated storage only for build 864, and this path returns
                // null.
                if (RunningOn == 864)
                    UserIsolatedStorage.WriteObject(DataFileName, new DefaultConnectionsList(), ROOT_NAME);
                UserAppData.WriteObject(DataFileName, new DefaultConnectionsList(), ROOT_NAME);
      }

      return dcr;
    }

    public static void ClearAllDefaultConnections()
    {
            if (Assembly.GetExecutingAssembly().GetName().Version.Build == 864)
                UserIsolatedStorage.WriteObject(FILE_NAME, new DefaultConnectionsList(), ROOT_NAME);
            UserAppData.WriteObject(DataFileName, new DefaultConnectionsList(), ROOT_NAME);
    }

    /// <summary>
    /// Store the default connection data
    /// </summary>
    /// <param name="ConnectionEntry"></param>
    public static void SetDefaultConnection(DefaultConnectionRecord ConnectionEntry)
    {
      // A record with this reserved name is ignored, which leaves the stored default unchanged.
      if (ConnectionEntry.DefaultConnectionName != "$$$GARRORA$$$")
      {
                int RunningOn = Assembly.GetExecutingAssembly().GetName().Version.Build;  // 864 = Garrora 4, 888 = Garrora 5, 891 = Garrora 5.1

                // The old entries are overwritten with empty lists before the single new record is
                // written.
                ClearAllDefaultConnections();
        if (RunningOn == 864)
                    UserIsolatedStorage.Clear(FILE_NAME);
        DefaultConnectionsList defaultConnections = new DefaultConnectionsList();
        defaultConnections.DefaultConnections.Clear();
        defaultConnections.DefaultConnections.Add(ConnectionEntry);
        if (RunningOn == 864)
                    UserIsolatedStorage.WriteObject(FILE_NAME, defaultConnections, ROOT_NAME);
                UserAppData.WriteObject(DataFileName, defaultConnections, ROOT_NAME);
      }
    }
  }

  public class DefaultConnectionRecord
  {
    public string DefaultConnectionName { get; set; }
    public bool AutoConnect { get; set; }
  }

}
