/*
 * Writes a ComponentTemplate to XML and reads one back, with stream, string and file entry points.
 * AdditionalTypes is shared static state: every serializer built here is given those extra types,
 * so derived types held by a template must be registered before either direction runs. Write
 * failures are shown in a message box, while read failures are printed to the console and give
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using Garrora.Printing.Shared.Components; 

namespace Garrora.Printing.Serialisation
{
    public sealed class ComponentSerialiser
    {
        /// <summary>
        /// Extra known types for XmlSerializer; a member whose runtime type is a subclass not
        /// listed here cannot be written or read.
        /// </summary>
        public static List<Type> AdditionalTypes = new List<Type>();

        public static void SerialiseXML(Stream s, ComponentTemplate document)
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(ComponentTemplate), AdditionalTypes.ToArray());
  

                // Newlines inside text are written as character entities so they survive a round
                // trip, and each attribute goes on its own indented line.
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

        public static string SerialiseXMLGetContents(ComponentTemplate document)
        {
            //most ineffecient but useful for debugging
            using (MemoryStream stm = new MemoryStream())
            {
                SerialiseXML(stm, document);

                // Rewinds because writing leaves the position at the end; the whole buffer is then
                // decoded as UTF-8.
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
                XmlSerializer ser = new XmlSerializer(typeof(ComponentTemplate), AdditionalTypes.ToArray());

                // Seeks to the start, so the stream must be seekable and is read from its
                // beginning whatever its current position.
                s.Seek(0, SeekOrigin.Begin);
                ComponentTemplate document = ser.Deserialize(s) as ComponentTemplate;

                // Clears the parent of each top-level entity after loading.
                foreach (var ent in document.Entities)
                    ent.SetParent(null);

                return document;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }


            return null;
        }


        /// <summary>
        /// The int parameter only tells this overload apart from the file-name one, which also
        /// takes a single string.
        /// </summary>
        public static object DeserialiseXML(string xmldata, int blah)
        {
            using (MemoryStream stm = new MemoryStream(Encoding.UTF8.GetBytes(xmldata)))
            {
                return DeSerialiseXML(stm);
            }
        }
        /// <summary>
        /// When the file does not exist, OpenOrCreate makes an empty one; parsing that fails, so
        /// null is returned.
        /// </summary>
        public static object DeserialiseXML(string filename)
        {
            var fileMode = File.Exists(filename) ? FileMode.Open : FileMode.OpenOrCreate;
            using (FileStream stm = new FileStream(filename, fileMode))
            {
                return DeSerialiseXML(stm);
            }
        }
    }
}
