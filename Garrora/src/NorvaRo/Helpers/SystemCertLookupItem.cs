/*
 * Carries one system certificate lookup entry as read from or written to a JSON file, and applies
 * lists of them to the stored TCertificateLookUp records. import and export move lists between a
 * file and objects. process first runs a one-time clear-out when the V2 lookup setting is off;
 * update then adds entries whose SystemGUID is unknown and rewrites those whose SystemHash
 * differs.
 */
using Garrora;
using Garrora.Data;
using Core;
using System;
using System.Collections.Generic;
using System.Text;

namespace NorvaRo.Helpers
{
    public class SystemCertLookupItem
    {
        public string Description { get; set; }

        public eCertificateLookUpType Type { get; set; }
        /// <summary>
        /// In JSON this value is read and written under the name ShortDescription, and it is copied
        /// into the stored ShortDescription field.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName ="ShortDescription")]
        public string ShortCode { get; set; }

        public string Code { get; set; }

        public string IsLegacy { get; set; }

        public string RefCode { get; set; }

        public string SystemHash { get; set; }

        public string SystemGUID { get; set; }

        public bool IsFavourite { get; set; }

        /// <summary>
        /// A missing file returns null rather than an empty list; malformed JSON throws from the
        /// deserializer.
        /// </summary>
        public static List<SystemCertLookupItem> import(string filename)
        {
            if (System.IO.File.Exists(filename))
            {
                
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<SystemCertLookupItem>>(System.IO.File.ReadAllText(filename));
            }

            return null;
        }

        /// <summary>
        /// Write failures are printed to the console and not rethrown, so the caller cannot tell
        /// that the export failed.
        /// </summary>
        public static void export(string filename, List<SystemCertLookupItem> items)
        {
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(items);

            try
            {
                System.IO.File.WriteAllText(filename, json, Encoding.UTF8);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        public static string GenerateHash(SystemCertLookupItem lookup)
        {
            // Joins the description, GUID and type name with bar separators, for example
            // "Flue|G1|" followed by the type name, and hashes that text.
            return TCertificateLookUp.GenerateHash(string.Format("{0}|{1}|{2}", lookup.Description, lookup.SystemGUID, lookup.Type));
        }

        public static void process(List<SystemCertLookupItem> items)
        {
            if(!Settings.Syncable.IsUsingCertificateLookupAPIV2)
            {
                //clear CL only if its the 1st time importing the legacy items
                var got = TCertificateLookUp.GetList(false);

                foreach(var g in got)
                {
                    g.Delete();
                }

                // The setting is switched on before the re-save loop, so this block runs only once
                // even if a later update throws.
                Settings.Syncable.IsUsingCertificateLookupAPIV2 = true;

                //fire hash for all CL else they wont be downloaded onto the device after the sync
                //Legacy undergo a SystemHash change

                var allCertLookups = TCertificateLookUp.GetList(true);

                foreach(var cl in allCertLookups)
                {
                    cl.SetSomethingChanged();
                    cl.Update();
                }
            }

            update(items);
        }

        /// <summary>
        /// IsLegacy text "1" becomes true, and any other text, including null, becomes false; new
        /// entries are not editable. Errors are logged and swallowed so that one bad item does not
        /// stop update.
        /// </summary>
        static void add(SystemCertLookupItem lookup)
        {
            try
            {


                var newItem = new TCertificateLookUp()
                {
                    Description = lookup.Description,
                    Type = lookup.Type,
                    ShortDescription = lookup.ShortCode
                };

                newItem.IsLegacy = lookup.IsLegacy == "1" ? true : false;
                newItem.IsFavourite = lookup.IsFavourite;
                newItem.RefCode = lookup.RefCode;
                newItem.SystemGUID = lookup.SystemGUID;
                newItem.SystemHash = lookup.SystemHash;
                newItem.Code = lookup.Code;
                newItem.IsEditable = false;

                newItem.Add(false);

                newItem.Update();
            }
            catch(Exception exc)
            {
                TDebug.Write(eDebugType.Error, exc.Message);
            }
        }

        public static void update(List<SystemCertLookupItem> items)
        {
            //Search for all items by SystemGUID and compare SystemHash if the same then skip else update
            foreach(var item in items)
            {
                // Items are matched on SystemGUID alone. An equal SystemHash skips the item even
                // if other fields differ, and a changed hash rewrites the description, codes and
                // hash but leaves the type, legacy and favourite flags as stored.
                var got = TCertificateLookUp.Get(item.SystemGUID);
                if(got == null)
                {
                    add(item);
                }
                else if(got.SystemHash != item.SystemHash)
                {
                    got.Description = item.Description;
                    got.RefCode = item.RefCode;
                    got.Code = item.Code;
                    got.ShortDescription = item.ShortCode;
                    got.SystemHash= item.SystemHash;

                    got.Update();
                }
            }
        }

        /// <summary>
        /// For example the output is the type name, then " - ", then the description.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} - {1}", Type, Description);
        }
    }

}
