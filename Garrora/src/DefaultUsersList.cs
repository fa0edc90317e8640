/*
 * Stores, for each connection name, the one user that logs in by itself, as an XML-serialised
 * DefaultUsersList under a fixed file name and root element. Every static operation branches on
 * the executing assembly's build number. At exactly 864 it reads from user isolated storage and
 * writes to both isolated storage and user app data. Above 864 it uses user app data alone. Below
 * 864 nothing is read, so lookups return null and SetDefaultUser stores nothing. SetDefaultUser
 * clears any entry for the connection before adding one, so it replaces an entry rather than
 * duplicating it.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

#endregion

namespace Garrora
{
    [Serializable]
    public class DefaultUsersList : IXmlSerializable
    {
        private const string FILE_NAME = "DefaultUsers.dat";
        private const string ROOT_NAME = "DefaultUsersRoot";
        /// <summary>
        /// Lookups and removals match Connection with C# string ==, which is exact and
        /// case-sensitive.
        /// </summary>
        public List<DefaultUserRecord> DefaultUsers { get; set; }

        public DefaultUsersList()
        {
            // Starting with an empty list lets the static methods persist a new instance as an
            // empty list, and lets Find and RemoveAll run on it.
            this.DefaultUsers = new List<DefaultUserRecord>();
        }

        /// <summary>
        /// Returns the same name as FILE_NAME, so both stores use one file name.
        /// </summary>
        private static string DataFileName
        {
            get
            {
            return FILE_NAME;
            }
        }


        /// <summary>
        ///     Serialise the object to string form.
        /// </summary>
        /// <returns>the XML string of the list</returns>

        public string XmlString(string rootName)
        {
            try
            {
                // The caller's root name replaces the element name the serializer would otherwise
                // take from the class.
                XmlRootAttribute xRoot = new XmlRootAttribute();
                xRoot.ElementName = rootName;
                xRoot.IsNullable = true;

                MemoryStream m = new MemoryStream();
                XmlSerializer x = new XmlSerializer(typeof(DefaultUsersList), xRoot);
                XmlTextWriter y = new XmlTextWriter(m, new UTF8Encoding(false));

                x.Serialize(y, this);
                m = (MemoryStream)y.BaseStream;

                // Decoding with UTF8 assumes the bytes were written as UTF-8 above; the
                // bytes carry no byte-order mark.
                return DefaultUsersList.UTF8ByteArrayToString(m.ToArray());
            }
            catch (Exception e)
            {
                // On any failure the exception goes to the console and callers receive null
                // instead of XML.
                Console.WriteLine(e);
                return null;
            }
        }


        /// <summary>
        ///     Utf 8 byte Array to string
        /// </summary>
        /// <param name="characters">The characters.</param>
        /// <returns>String</returns>
        private static String UTF8ByteArrayToString(Byte[] characters)
        {
            var utf8Encoding = new UTF8Encoding();
            return utf8Encoding.GetString(characters);
        }

        public static void CopyDefaultUserFromUIStoUserAppData()
        {
            // At any other build number this method does nothing.
            if (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build == 864)
            {
                // When the isolated copy is missing or unreadable, an empty list is written to
                // user app data instead.
                DefaultUsersList dul = UserIsolatedStorage.ReadObject(FILE_NAME, ROOT_NAME, typeof(DefaultUsersList)) as DefaultUsersList;
                if (dul != null)
                {
                    UserAppData.WriteObject(DataFileName, dul, ROOT_NAME, true);
                }
                else
                {
                    UserAppData.WriteObject(DataFileName, new DefaultUsersList(), ROOT_NAME, true);
                }
            }
        }


        public static DefaultUserRecord GetDefaultUser(string ConnectionName)
        {
            DefaultUserRecord defaultUserRecord= null;
            DefaultUsersList dul = null;

            int version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build;
            if (version == 864)
                dul = UserIsolatedStorage.ReadObject(FILE_NAME, ROOT_NAME, typeof(DefaultUsersList)) as DefaultUsersList;
            else if (version > 864)
                dul = UserAppData.ReadObject(DataFileName, ROOT_NAME, typeof(DefaultUsersList), true) as DefaultUsersList;

            if (dul != null)
            {
                // Find returns the first record whose Connection equals the name, or null when
                // there is none.
                defaultUserRecord = dul.DefaultUsers.Find((o) => { return o.Connection == ConnectionName; });
            }
            else if (!UserAppData.Exists(DataFileName, true))
            {
                // A missing list is created empty; a stored list that could not be read is left
                // as it is, so its default users are not lost.
                if (version == 864)
                    UserIsolatedStorage.WriteObject(FILE_NAME, new DefaultUsersList(), ROOT_NAME);

                // This also runs below build 864, where dul was never read and so is always null.
                UserAppData.WriteObject(DataFileName, new DefaultUsersList(), ROOT_NAME, true);
            }
            return defaultUserRecord;
        }

        public static void ClearDefaultUser(string ConnectionName)
        {
            int version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build;
            DefaultUsersList dul = null;
            if (version == 864)
                dul = UserIsolatedStorage.ReadObject(FILE_NAME, ROOT_NAME, typeof(DefaultUsersList)) as DefaultUsersList;
            else if (version > 864)
                dul = UserAppData.ReadObject(DataFileName, ROOT_NAME, typeof(DefaultUsersList), true) as DefaultUsersList;

            if (dul != null)
            {
                // RemoveAll drops every record for the connection, not just the first.
                dul.DefaultUsers.RemoveAll((o) => { return o.Connection == ConnectionName; });
                if (version == 864)
                    UserIsolatedStorage.WriteObject(FILE_NAME, dul, ROOT_NAME);
                UserAppData.WriteObject(DataFileName, dul, ROOT_NAME, true);
            }
            else
            {
                // A list that could not be read is replaced by an empty one, which also drops the
                // entries for every other connection.
                if (version == 864)
                    UserIsolatedStorage.WriteObject(FILE_NAME, new DefaultUsersList(), ROOT_NAME);
                UserAppData.WriteObject(DataFileName, new DefaultUsersList(), ROOT_NAME, true);
            }
        }

        /// <summary>
        /// Both stores are overwritten with an empty list without reading them first.
        /// </summary>
        public static void ClearAllDefaultUsers()
        {
            int version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build;
            if (version == 864)
                UserIsolatedStorage.WriteObject(FILE_NAME, new DefaultUsersList(), ROOT_NAME);

            UserAppData.WriteObject(DataFileName, new DefaultUsersList(), ROOT_NAME, true);
        }

        public static void SetDefaultUser(DefaultUserRecord UserEntry)
        {
            int version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build;

            // ClearDefaultUser removes and saves first. The list is then read back, so the new
            // entry is added to the cleared copy.
            ClearDefaultUser(UserEntry.Connection);
            // Add new one
            DefaultUsersList dul = null;
            if (version == 864)
                dul = UserIsolatedStorage.ReadObject(FILE_NAME, ROOT_NAME, typeof(DefaultUsersList)) as DefaultUsersList;
            else if (version > 864)
                dul = UserAppData.ReadObject(DataFileName, ROOT_NAME, typeof(DefaultUsersList), true) as DefaultUsersList;

            // When nothing could be read, which includes every build below 864, the entry is not
            // stored.
            if (dul != null)
            {
                dul.DefaultUsers.Add(UserEntry);
                if (version == 864)
                    UserIsolatedStorage.WriteObject(FILE_NAME, dul, ROOT_NAME);

                UserAppData.WriteObject(DataFileName, dul, ROOT_NAME, true);
            }
        }

        /// <summary>
        /// Joins the four strings in order with no separator, e.g. "A", "b", "c", "d" gives "Abcd".
        /// </summary>
        public static string hashKey(string pConnection, string pDefaultUserName, string password, string pCreatedBy)
        {
            return pConnection + pDefaultUserName + password + pCreatedBy;
        }
    }

    /// <summary>
    /// The user that logs in by itself on a connection, and the hash that proves the stored password.
    /// </summary>
    public class DefaultUserRecord
    {
        public string Connection { get; set; }
        public string DefaultUser { get; set; }
        public string Hash { get; set; }
    }
}
