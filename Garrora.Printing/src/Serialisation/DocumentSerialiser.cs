/*
 * Converts a DocumentOutline to and from XML, and makes deep copies by round-tripping through a
 * string. Both directions call the optional GetSerialiserTypes callback each time, so plugin types
 * the callback returns can appear in the document. Without the callback, only the types
 * XmlSerializer finds from DocumentOutline itself are handled. Reading rewinds the stream, runs
 * PostConstructor on the result by default, and returns null after printing any exception. Writing
 * reports failures in a message box.
 */
using Garrora.Printing.Shared.Document;
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace Garrora.Printing.Serialisation
{
    public sealed class DocumentSerialiser
    {
        /// <summary>
        /// The addition of this function allows a callback to be made when serialising
        /// so the deserialisation code can deserialise plugin control specific
        /// data to plugin control objects
        /// </summary>
        public static Func<Type[]> GetSerialiserTypes { get; set; }


        public static void SerialiseXML(Stream s, DocumentOutline document)
        {
            try
            {

                //For plugin control
                Type[] additionalTypes = GetSerialiserTypes?.Invoke();
                // A missing callback, or one that returns null, falls back to the plain serializer
                // for DocumentOutline.
                XmlSerializer ser = null;
                if (additionalTypes != null)
                {
                    ser = new XmlSerializer(typeof(DocumentOutline), additionalTypes);
                } else
                {
                    ser = new XmlSerializer(typeof(DocumentOutline));
                }


                // Entitized newlines keep line breaks in text values intact through a round trip.
                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings()
                {
                    NewLineHandling = NewLineHandling.Entitize,
                    NewLineOnAttributes = true,
                    Indent = true
                };

                using (XmlWriter xml = XmlWriter.Create(s, xmlWriterSettings))
                {
                    ser.Serialize(xml, document);
                }
            } 
            catch (Exception ee)
            {
                MessageBox.Show(ee.ToString());
            }           
        }

        /// <summary>
        /// Copy the document outline by serialising then deserialsing a throw away copy of it
        /// </summary>
        /// <param name="outline"></param>
        /// <returns></returns>
        public static DocumentOutline Copy(DocumentOutline outline)
        {
            // Goes text-out, text-in, so the copy shares no objects with the source and is
            // post-constructed; a failure on either side ends in null.
            return DeserialiseXML(SerialiseXMLGetContents(outline), 1) as DocumentOutline;
        }

        public static string SerialiseXMLGetContents(DocumentOutline document)
        {
            //most ineffecient but useful for debugging
            using (MemoryStream stm = new MemoryStream())
            {
                SerialiseXML(stm, document);

                // Rewinds after writing so the whole buffer can be read back and decoded as UTF-8.
                stm.Seek(0, SeekOrigin.Begin);

                byte[] bytes = new byte[stm.Length];
                stm.Read(bytes, 0, (int)stm.Length);
                return Encoding.UTF8.GetString(bytes);
            }
        }

        public static object DeSerialiseXML(Stream s, bool postConstruct = true)
        {
            try
            {
                //For plugin control
                Type[] additionalTypes = GetSerialiserTypes?.Invoke();
                XmlSerializer ser = null;
                if (additionalTypes != null)
                {
                    ser = new XmlSerializer(typeof(DocumentOutline), additionalTypes);
                }
                else
                {
                    ser = new XmlSerializer(typeof(DocumentOutline));
                }

                // Seeks to the start, so the stream must be seekable.
                s.Seek(0, SeekOrigin.Begin);
                DocumentOutline document = ser.Deserialize(s) as DocumentOutline;

                // Callers that pass false get the raw deserialised object without PostConstructor
                // having run.
                if (postConstruct)
                    document.PostConstructor();

                return document;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }


            return null;
        }


        /// <summary>
        /// The int parameter is not read; it only separates this string overload from the file-name
        /// one.
        /// </summary>
        public static object DeserialiseXML(string xmldata, int blah)
        {
            using (MemoryStream stm = new MemoryStream(Encoding.UTF8.GetBytes(xmldata)))
            {
                return DeSerialiseXML(stm);
            }
        }
        /// <summary>
        /// A missing file is created empty, and reading it gives null.
        /// </summary>
        public static object DeserialiseXML(string filename)
        {
            var fileMode= File.Exists(filename) ? FileMode.Open : FileMode.OpenOrCreate;
            using (FileStream stm = new FileStream(filename,fileMode))
            {
                return DeSerialiseXML(stm);
            }
        }
    }
}
