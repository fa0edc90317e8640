/*
 * Saves per-user text and XML-serialized objects as named files in isolated storage scoped to the
 * user and the calling assembly. Write deletes any old file before writing, Read returns null when
 * the file is absent, and ReadObject pairs Read with DeserializeObject to rebuild an object of a
 * given type under a caller-supplied root element name. Each call opens and closes its own store.
 */
using System;
using System.Text;
using System.IO.IsolatedStorage;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Windows.Forms;



namespace Garrora
{
	public class UserIsolatedStorage
	{

        /// <summary>
        /// Deletes three fixed files; Clear skips any that are missing.
        /// </summary>
        public static void ClearAll()
        {

            UserIsolatedStorage.Clear("DefaultConnection.dat");
            UserIsolatedStorage.Clear("DefaultUsers.dat");
            UserIsolatedStorage.Clear("ScreenLocation.dat");

        }
        /// <summary>
        /// Deleting only when present makes clearing a missing file a no-op; the store is closed
        /// even if deletion throws.
        /// </summary>
        public static void Clear(string fileName)
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForAssembly();

            try
            {
                if (isoStore.FileExists(fileName)) isoStore.DeleteFile(fileName);
            }
            finally
            {
                isoStore.Close();
            }
        }

        /// <summary>
        /// Returns null when the file is missing or empty, when deserialization fails, or when the
        /// result does not implement IXmlSerializable.
        /// </summary>
        public static IXmlSerializable ReadObject(string fileName,string rootName,Type t){

            IXmlSerializable obj = null;

            string xml = Read(fileName);
            if ((xml != null) && (xml.Length > 0))
            {
                obj = DeserializeObject(xml,rootName, t) as IXmlSerializable;

            }

            return obj;
        }

        /// <summary>
        /// Reads the whole file as text; only a missing file becomes null, other I/O errors
        /// propagate after the store is closed.
        /// </summary>
        public static string Read(string fileName)
        {
            string s=null;
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForAssembly();
        
            try
            {
                var isoFileReader = new StreamReader(
                                     new IsolatedStorageFileStream(fileName,
                                        FileMode.Open, isoStore)
                                  );

                s= isoFileReader.ReadToEnd(); ;
                isoFileReader.Close();
                isoFileReader.Dispose();
            }
            catch (FileNotFoundException)
            {
            }
            finally
            {
                isoStore.Close(); isoStore.Dispose();
            }
            return s;
        }

        public static void WriteObject(string fileName, IXmlSerializable obj,string rootName)
        {

            // rootName is passed to XmlString, and the same name must be given to ReadObject to
            // read the file back.
            string xmlText = obj.XmlString(rootName);
            Write(fileName, xmlText);

        }

        public static void Write(string fileName, string text)
        {
            // Deleting first matters because OpenOrCreate does not truncate: shorter text written
            // over a longer old file would leave its trailing bytes.
            Clear(fileName);

            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForAssembly();

            try
            {
                var isoFileWriter = new StreamWriter(
                                     new IsolatedStorageFileStream(fileName,
                                         FileMode.OpenOrCreate, isoStore));
                isoFileWriter.Write(text);
                isoFileWriter.Close();
                isoFileWriter.Dispose();
            }
            catch (FileNotFoundException)
            {
            }
            finally
            {
                isoStore.Close(); isoStore.Dispose();
            }
        }

        /// <summary>
        /// The root attribute replaces the type's default root element name with rootName; any
        /// exception, such as a mismatched root or malformed XML, gives null.
        /// </summary>
        public static object DeserializeObject(string xmlString,string rootName, System.Type t)
        {
            try
            {
                XmlSerializer serializer;
                XmlRootAttribute xRoot = new XmlRootAttribute();

                xRoot.ElementName = rootName;
                xRoot.IsNullable = true;

                serializer = new XmlSerializer(t, xRoot);

                
                // The text is encoded as UTF-8 bytes and deserialized from a memory stream
                // starting at position 0.
                MemoryStream memStream = new MemoryStream(StringToUTF8ByteArray(xmlString));
                XmlTextWriter xmlWriter = new XmlTextWriter(memStream, Encoding.UTF8);
                return serializer.Deserialize(memStream);
            }
            catch
            {

            }
            return null;
        }

        static private byte[] StringToUTF8ByteArray(String pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }




	}
}
