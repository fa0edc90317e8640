/*
 * Stores text, and objects serialised to XML, as files in a per-user application-data folder. The
 * folder name depends on the active edition and, for certification editions, on the database. Each
 * call works out the folder again through AppDataDir, so the same file name can resolve to
 * different folders as the context changes. Failures to create, delete, read and write files are
 * written to the remote audit as warnings rather than thrown, so reads fall back to an empty
 * string or null.
 */
using Garrora.Data;
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Garrora
{
    public class UserAppData
    {
        const string APPDATA_SUBDIR = @"Garrora Service";
        const string APPDATA_SUBDIR_Certification_Generic = @"Garrora Certification";
        const string APPDATA_SUBDIR_Certification_ELLATRA = @"Garrora Certification ELLATRA";
        const string APPDATA_SUBDIR_Certification_GarroraGas = @"Garrora Certification GarroraGas";

        /// <summary>
        /// Carries the kind of operation that failed, along with the message and the inner
        /// exception.
        /// </summary>
        public class UserAppDataException : Exception
        {
            //-----------------------------------------------------------------------
            public enum eUserAppDataExceptionType
            {
                CreateFolder,
                DeleteFile,
                WriteFile,
                ReadFile,
            }
            //-----------------------------------------------------------------------
            public eUserAppDataExceptionType ExceptionType { get; private set; }
            //-----------------------------------------------------------------------
            public UserAppDataException(eUserAppDataExceptionType exceptionType, string message, Exception innerException) : base(message, innerException)
            {
                ExceptionType = exceptionType;
            }
            //-----------------------------------------------------------------------

        }
        /// <summary>
        /// Certification editions use a folder per database when defaultUsers is true, for example
        /// "Garrora Certification_" followed by the database GUID. Every other case uses the
        /// shared "Garrora Service" folder.
        /// </summary>
        static string AppDataDir(bool defaultUsers)
        {
            string appDataDir = @"";
            // A missing context, activation info or minor flavour falls back to the shared folder.
            if (TContext.Current != null && TContext.Current.ActivationInfo != null && TContext.Current.ActivationInfo.MinorFlavour != null)
            {
                switch (TContext.Current.ActivationInfo.MinorFlavour)
                {
                    case Core.eMinorFlavour.Certification_Generic:
                        appDataDir = APPDATA_SUBDIR_Certification_Generic;
                        // With defaultUsers false, a certification edition still gets its own
                        // edition folder, only without the GUID suffix, for example "Garrora
                        // Certification".
                        if (defaultUsers == true)
                        {
                            appDataDir = appDataDir + @"_" + Settings.System.Database_GUID;
                        }
                        break;
                    case Core.eMinorFlavour.Certification_ELLATRA:
                        appDataDir = APPDATA_SUBDIR_Certification_ELLATRA;
                        if (defaultUsers == true)
                        {
                            appDataDir = appDataDir + "_" + Settings.System.Database_GUID;
                        }
                        break;

                    case Core.eMinorFlavour.GarroraGas:
                        appDataDir = APPDATA_SUBDIR_Certification_GarroraGas;
                        if (defaultUsers == true)
                        {
                            appDataDir = appDataDir + @"_" + Settings.System.Database_GUID;
                        }
                        break;
                    default:
                        appDataDir = APPDATA_SUBDIR;
                        break;
                }
            }
            else
            {
                appDataDir = APPDATA_SUBDIR;
            }

            // The folder sits under the roaming application-data folder of the current Windows
            // user.
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appDataDir);
        }

        /// <summary>
        /// Defaults to the per-database folder, unlike ReadObject and WriteObject, which default to
        /// false. A failure to create the folder is only logged, so callers check for the folder
        /// again afterwards.
        /// </summary>
        static void CreateUserAppDataDir(bool defaultUsers = true)
        {
            if (!Directory.Exists(AppDataDir(defaultUsers)))
            {
                try
                {
                    Directory.CreateDirectory(AppDataDir(defaultUsers));
                }
                catch (Exception ex)
                {
                    TAudit.RemoteWrite(TConst.eRemoteAuditType.Warning, String.Format("Unable to create path {0}", AppDataDir(defaultUsers)));
                }
            }
        }

        /// <summary>
        /// Does nothing when the folder or the file is missing; a failed delete is logged and the
        /// file stays.
        /// </summary>
        public static void Clear(string fileName, bool defaultUsers)
        {
            if (Directory.Exists(AppDataDir(defaultUsers)))
            {
                string path = System.IO.Path.Combine(AppDataDir(defaultUsers), fileName);
                if (File.Exists(path))
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch (Exception ex)
                    {
                        TAudit.RemoteWrite(TConst.eRemoteAuditType.Warning, String.Format("Unable to delete file {0}", path));
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the file is missing, empty or unreadable, when the XML cannot be
        /// deserialised, or when the result does not implement IXmlSerializable. Exceptions other
        /// than InvalidOperationException still propagate.
        /// </summary>
        public static IXmlSerializable ReadObject(string fileName, string rootName, Type t, bool defaultUsers = false)
        {
            try
            {

                IXmlSerializable obj = null;
                string xmlString = Read(fileName, defaultUsers);
                if ((xmlString != null) && (xmlString.Length > 0))
                {
                    obj = UserAppData.DeserializeObject(xmlString, rootName, t) as IXmlSerializable;
                }
                return obj;
            }
            catch(InvalidOperationException Ex)
            {
                return null;
            }
        }

        /// <summary>
        /// True only when both the folder and the file exist; the file's content is not checked.
        /// </summary>
        public static bool Exists(string fileName, bool defaultUsers)
        {
            return Directory.Exists(AppDataDir(defaultUsers)) && File.Exists(System.IO.Path.Combine(AppDataDir(defaultUsers), fileName));
        }

        /// <summary>
        /// Returns string.Empty for a missing folder, a missing file or a failed read, so callers
        /// cannot tell these apart from an empty file.
        /// </summary>
        public static string Read(string fileName, bool defaultUsers)
        {
            string text = string.Empty;
            if (Directory.Exists(AppDataDir(defaultUsers)))
            {
                string path = System.IO.Path.Combine(AppDataDir(defaultUsers), fileName);
                if (File.Exists(path))
                {
                    try
                    {
                        using (StreamReader reader = new StreamReader(path))
                        {
                            text = reader.ReadToEnd();
                            reader.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        TAudit.RemoteWrite(TConst.eRemoteAuditType.Warning, String.Format("Unable to read {0}", path));
                    }
                }
            }
            return text;
        }



        /// <summary>
        /// The XML text from XmlString(rootName) is written through Write, replacing any earlier
        /// file.
        /// </summary>
        public static void WriteObject(string fileName, IXmlSerializable obj, string rootName, bool defaultUsers = false)
        {
            string xmlString = obj.XmlString(rootName);
            Write(fileName, xmlString, defaultUsers);
        }

        public static void Write(string fileName, DateTime value, bool defaultUsers)
        {
            // Uses DateTime.ToString() under the current culture, so the stored text follows that
            // machine's date format.
            Write(fileName, value.ToString(), defaultUsers);
        }

        public static void Write(string fileName, string text, bool defaultUsers)
        {
                // Clears first because OpenOrCreate does not truncate. Without the delete, a
                // shorter text written over a longer file would leave the old file's tail behind.
                Clear(fileName, defaultUsers);
                CreateUserAppDataDir(defaultUsers);
                string path = System.IO.Path.Combine(AppDataDir(defaultUsers), fileName);
                try
                {
                    // Checked again because CreateUserAppDataDir only logs a failure; if the
                    // folder is still missing, nothing is written and nothing is logged.
                    if (Directory.Exists(AppDataDir(defaultUsers)))
                    {
                        using (FileStream stream1 = File.Open(path, FileMode.OpenOrCreate, FileAccess.Write))
                        {
                            using (StreamWriter writer = new StreamWriter(stream1))
                            {
                                try
                                {
                                    // WriteLine adds a line terminator, so Read returns the text
                                    // followed by a newline.
                                    writer.WriteLine(text);
                                }
                                finally
                                {
                                    writer.Close();
                                    stream1.Close();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                TAudit.RemoteWrite(TConst.eRemoteAuditType.Warning, String.Format("Unable to write file {0}", path));
            }
        }

        /// <summary>
        /// The root attribute replaces the type's own root element name with rootName. Malformed
        /// XML raises InvalidOperationException from XmlSerializer; ReadObject catches it, but this
        /// method does not.
        /// </summary>
        public static object DeserializeObject(string xmlString, string rootName, Type t)
        {
            XmlRootAttribute attrib = new XmlRootAttribute();
            attrib.ElementName = rootName;
            attrib.IsNullable = true;
            XmlSerializer serializer = new XmlSerializer(t, attrib);
            // Converts the text to UTF-8 bytes so the serializer can read it as a stream.
            MemoryStream stream = new MemoryStream(StringToUTF8ByteArray(xmlString));
            return serializer.Deserialize(stream);
        }

        private static byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }
    }

}
