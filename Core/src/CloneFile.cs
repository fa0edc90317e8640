/*
 * Reads an optional Clone.xml from a given folder with XmlSerializer into a CloneFile holding a
 * source path, a date and a message.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Core
{
    public class CloneFile
    {
        public string CloneOfPath { get; set; }
        public DateTime CloneDate { get; set; }
        public string Message { get; set; }

        public static CloneFile Load(string dir)
        {
            // Stays null when the folder has no Clone.xml; a present but malformed file makes
            // Deserialize throw.
            CloneFile cf = null;
            string xmlfile = Path.Combine(dir, "Clone.xml");
            if (File.Exists(xmlfile))
            {
                using (TextReader reader = new StreamReader(xmlfile))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(CloneFile));
                    cf = serializer.Deserialize(reader) as CloneFile;
                    reader.Close();
                }
            }
            return cf;
        }
    }
}
