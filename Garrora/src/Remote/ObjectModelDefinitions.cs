/*
 * Describes the fields and tables a remote view shows for one item type, and moves these
 * descriptions between memory, XML files and stored JSON layouts. Save writes the instance as XML
 * into a directory under a name built by FileName, and LoadFile reads such a file back. Load
 * instead fetches a per-user layout through TRemoteLayout.Get and parses its bytes as JSON.
 * OriginalDefinitionsItems is a shared static list with one entry per RemoteGUIDs value.
 */
using Garrora.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Garrora.Remote
{
    public class ObjectModelDefinitions : Garrora4RemoteSerialisable
    {
        /// <summary>
        /// Fixed identifier strings, one per built-in item type. They are static fields rather than
        /// constants, and OriginalDefinitionsItems copies their values when it is built.
        /// </summary>
        public class RemoteGUIDs { 
            public static string Job = "93378192-5406-47D7-BB8A-7DF962FA9CCD";
            public static string Quotes = "8BAE6FC4-70EE-4A16-8280-D2983840AB1A";
            public static string Invoice = "A6101BD1-50C5-4F8E-B4EE-BDADA47E57D9";
            public static string PurchaseOrder = "34FA7447-8BC3-4CBC-864A-A2E96499C06E";
            public static string Credit = "31683218-231A-4A6B-B8D3-E05BC14F6EB4";
            public static string SalesOrder = "2B436B1C-0DB6-49EA-934D-BACA60CCEF50";
            public static string ServiceIncident = "6A639CAD-01DA-4E61-BF69-D004B1069CAA";
            public static string DiaryItem = "B3078500-05B7-4A23-BB39-6CFE955F3D2A";
            public static string Contract = "AA264171-30CF-4A9D-A463-72674D85415A";
        };  

        //Defs
        public new float Version { get; set; } = 1.0f;

        public string ItemGUID { get; set; }
        public string Name { get; set; }
        public List<FieldDefinition> Fields { get; set; } = new List<FieldDefinition>();
        public List<ListDefinitions> Tables { get; set; } = new List<ListDefinitions>();

        public bool LoadedFromRemote { get; set; }
        public string Mode { get; set; }
        public int UserID { get; set; }
        public Type Type { get; set; }

        /// <summary>
        /// For example, ItemGUID abc, Mode View and UserID 7 give abc_View_7.xml. A null ItemGUID
        /// or Mode leaves that part empty.
        /// </summary>
        public string FileName()
        {
            return String.Format("{0}_{1}_{2}.xml", ItemGUID, Mode, UserID);
        }

        public void Save(string Directory)
        {
            var fullPath = Path.Combine(Directory, FileName());
            var serializer = new System.Xml.Serialization.XmlSerializer(GetType());
            // Truncate empties an existing file before writing, so a shorter document leaves none
            // of the old bytes behind. OpenOrCreate is used only when the file is absent.
            var countedFileMode = File.Exists(fullPath) ? FileMode.Truncate : FileMode.OpenOrCreate;

            using (var stream = new FileStream(fullPath, countedFileMode))
            {
                serializer.Serialize(stream, this);
            }
        }

        private static T OBJECT<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Returns null when TRemoteLayout.Get finds no layout for this user and item type, or when
        /// the layout bytes fail to parse as JSON. The parse exception is swallowed.
        /// </summary>
        public static ObjectModelDefinitions Load(int userID, string ViewMode, string ItemType)
        {
            var layout = TRemoteLayout.Get(userID, ItemType);

            if (layout != null)
            {
                var remoteJson = System.Text.Encoding.ASCII.GetString(layout.LayoutData);

                try
                {
                    return OBJECT<ObjectModelDefinitions>(remoteJson);
                }
                catch (Exception)
                {
                }
            }

            return null;
        }
        /// <summary>
        /// A process-wide list built once. Each entry sets only ItemGUID, Name and Type, leaving
        /// Mode null, UserID 0, and Fields and Tables empty.
        /// </summary>
        public static List<ObjectModelDefinitions> OriginalDefinitionsItems { get; set; } = new List<ObjectModelDefinitions>() { //WARNING - ORDER IS ABSOLUTELY!!!! IMPORTANT
            new ObjectModelDefinitions() { ItemGUID = RemoteGUIDs.Job, Name = "Jobsheet", Type = typeof(TJob)},
            new ObjectModelDefinitions() { ItemGUID = RemoteGUIDs.Quotes, Name = "Quote", Type = typeof(TQuote)},
            new ObjectModelDefinitions() { ItemGUID = RemoteGUIDs.Invoice, Name = "Invoice", Type = typeof(TInvoice)},
            new ObjectModelDefinitions() { ItemGUID = RemoteGUIDs.PurchaseOrder, Name = "Purchase Order", Type = typeof(TPurchaseOrder)},
            new ObjectModelDefinitions() { ItemGUID = RemoteGUIDs.Credit, Name = "Credit Note", Type = typeof(TCredit)},
            new ObjectModelDefinitions() { ItemGUID = RemoteGUIDs.SalesOrder, Name = "Sales Order", Type = typeof(TSalesOrder)},
            new ObjectModelDefinitions() { ItemGUID = RemoteGUIDs.ServiceIncident, Name = "Service Incident", Type = typeof(TServiceIncident)},
            new ObjectModelDefinitions() { ItemGUID = RemoteGUIDs.DiaryItem, Name = "Diary Item", Type = typeof(TDiary)},
            new ObjectModelDefinitions() { ItemGUID = RemoteGUIDs.Contract, Name = "Contract", Type = typeof(TContract)},

        };

        /// <summary>
        /// Unlike Load, errors are not caught here: malformed XML makes Deserialize throw. Only a
        /// missing file gives null.
        /// </summary>
        public static ObjectModelDefinitions LoadFile(string fullPath)
        {
            ObjectModelDefinitions objectModel;
            if (File.Exists(fullPath))
            {
                var serialiser = new XmlSerializer(typeof(ObjectModelDefinitions));
                using (var stream = new FileStream(fullPath, FileMode.Open))
                {
                    objectModel = serialiser.Deserialize(stream) as ObjectModelDefinitions;
                }
            }
            else
            {
                return null;
            }
            
            return objectModel;
        }
    }
}
