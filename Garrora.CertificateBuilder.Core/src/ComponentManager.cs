/*
 * Keeps an index of stored components, each with a title, a category and a file name, and reads or
 * writes that index as XML. Groups reduces the index to one entry per category, which gives a
 * category list.
 */
using Garrora.CertificateBuilder.Core.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Garrora.CertificateBuilder.Core
{
    public class ComponentManager
    {
        public List<ComponentIndex> Index { get; set; } = new List<ComponentIndex>();

        public List<ComponentIndex> Groups
        {
            get
            {
                // Keeps the first entry of each category in index order. Example: with index
                // entries A(Text), B(Image) and C(Text), it returns A and B. Entries with a null
                // Category form one group of their own.
                return Index.GroupBy(p => p.Category).Select(g => g.First()).ToList();
            }
        }

        /// <summary>
        /// Any failure, including a missing file or bad XML, returns null without reporting the
        /// cause.
        /// </summary>
        public static ComponentManager Load(string filename)
        {
            try
            {
                System.Xml.Serialization.XmlSerializer sXML = new XmlSerializer(typeof(ComponentManager));

                using (System.IO.FileStream rd = new System.IO.FileStream(filename, System.IO.FileMode.Open))
                {
                    return sXML.Deserialize(rd) as ComponentManager;
                    
                }
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// A failed save throws to the caller.
        /// </summary>
        public static void Save(string filename, ComponentManager compM)
        {
            try
            {
                XmlSerializer sXML = new XmlSerializer(typeof(ComponentManager));
                // Truncate overwrites an existing file, and CreateNew creates a new one.
                var filemode = System.IO.File.Exists(filename) ? System.IO.FileMode.Truncate : System.IO.FileMode.CreateNew;
                using (FileStream wr = new System.IO.FileStream(filename, filemode))
                {
                    sXML.Serialize(wr, compM);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }


    public class ComponentIndex
    {
        public string Title { get; set; }
        public string Category { get; set; }
        public string Filename { get; set; }

        public override string ToString()
        {
            return this.Title;
        }

        /// <summary>
        /// Replaces each listed character with a space and keeps all other characters. Example:
        /// "a/b:c" becomes "a b c". A null fname throws at the first Replace call.
        /// </summary>
        public string CleanFilename(string fname)
        {
            char[] invalids = new char[] { '\\', '/', '<', '>', ':', ';', '#', '?' };
            string x = fname;
            foreach(char c in invalids)
            {
                x= x.Replace(c, ' ');
            }

            return x;
        }
        
    }
}
