/*
 * Turns each parsed CSV row, keyed by header name, into a TEquipment. It takes the record from
 * ItemForImportOptions using the chosen duplicate column, links it to a site found through the
 * chosen link column, and then copies only the optional columns the row contains. A row whose site
 * cannot be found raises a warning and is dropped. Category values reuse an in-memory
 * classification with the same description or get a new one. Items in ImportItems are saved or
 * cancelled together, with one event per item.
 */
namespace Garrora.CSV
{
    using System.Collections.Generic;
    using System.Linq;
    using Garrora.Data;

    public class TEquipmentImport : TImportBase<TEquipment>
    {
        /// <summary>
        /// Description of the parent classification under which category classifications are
        /// created.
        /// </summary>
        private const string EQUIPMENT_CATEGORY_DESCRIPTION = "Equipment Category";

        public TEquipmentImport()
        {
            // Both lists start empty because CategoryForValue searches ClassificationsInMemory and
            // TotalRecords counts both lists, and neither would work on null.
            this.ClassificationsInMemory = new List<TClassification>();
            this.ClassificationLinksInMemory = new List<TClassificationLink>();
        }

        /// <summary>
        /// These Description strings are the exact values SiteForValue compares
        /// ImportOptions.LinkBy against; "Site Reference" is the default.
        /// </summary>
        public override List<LinkFieldInfo> LinkFields
        {
            get
            {
                return new List<LinkFieldInfo>()
                {
                    new LinkFieldInfo() { Description = "Site Reference", Default = true },
                    new LinkFieldInfo() { Description = "Site Description" }
                };
            }
        }

        /// <summary>
        /// These descriptions match the strings RecordIDForValue checks: "Serial" selects the
        /// serial lookup, and any other value selects the reference lookup.
        /// </summary>
        public override List<DuplicateFieldInfo> DuplicateFields
        {
            get
            {
                return new List<DuplicateFieldInfo>()
                {
                    new DuplicateFieldInfo() { Description = "Serial", Default = true },
                    new DuplicateFieldInfo() { Description = "Reference" }
                };
            }
        }

        public override TEquipment ProcessImportDictionary(Dictionary<string, string> dictionary)
        {
            var duplicateField = this.ImportOptions.DuplicateField;

            // A null result means the row produces no item, so it is skipped before any field is
            // set.
            var equipment = this.ItemForImportOptions<TEquipment>(this.ImportOptions, dictionary, duplicateField);
            if (equipment == null)
            {
                return null;
            }

            this.CurrentRecord = equipment;

            equipment.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();

            // Set before the site check so that the warning below can name the equipment. Unlike
            // the later columns, it is assigned whether or not the row has a Description column.
            equipment.Description = this.ValueForKey(dictionary, "Description", true);

            // ADDRESS
            var siteRef = this.ValueForKey(dictionary, this.ImportOptions.LinkBy, true);
            // siteRef comes from whichever column LinkBy names. An address whose ForeignID is 0 or
            // less counts as not found.
            var address = this.SiteForValue(siteRef);
            if (address != null && address.ForeignID > 0)
            {
                equipment.AddressID = address.ID;
                equipment.AddressGrouping = address.Grouping;  // Set the address group of the Equipment item to be the same as the parsed address
            }
            else
            {
                // Returning null drops the row with a warning instead of keeping equipment that
                // has no site.
                this.AddWarning(string.Format("Could not find site {0} for equipment {1}", siteRef, equipment.Description), "No action taken");
                return null;
            }

            // MAKE
            if (dictionary.ContainsKey("Make"))
            {
                // Each optional column is copied only when its header is present. A missing column
                // leaves that property as ItemForImportOptions returned it.
                equipment.Make = this.ValueForKey(dictionary, "Make", true);
            }

            // MODEL
            if (dictionary.ContainsKey("Model"))
            {
                equipment.Model = this.ValueForKey(dictionary, "Model", true);
            }

            // SERIAL
            if (dictionary.ContainsKey("Serial"))
            {
                equipment.Serial = this.ValueForKey(dictionary, "Serial", true);
            }

            // REFERENCE
            if (dictionary.ContainsKey("Reference"))
            {
                equipment.RefNo = this.ValueForKey(dictionary, "Reference", true);
            }

            // CATEGORY
            if (dictionary.ContainsKey("Category"))
            {
                equipment.CategoryClassification = this.CategoryForValue(this.ValueForKey(dictionary, "Category", true));
            }

            // INSTALL DATE
            if (dictionary.ContainsKey("Install Date"))
            {
                equipment.InstallDate = this.SetSafeDateForValue(this.ValueForKey(dictionary, "Install Date", true));
            }

            // WARRANTY DATE
            if (dictionary.ContainsKey("Warranty Date"))
            {
                equipment.WarrantyExpiry = this.SetSafeDateForValue(this.ValueForKey(dictionary, "Warranty Date", true));
            }

            if (dictionary.ContainsKey("Next Service Due"))
            {
                equipment.NextServiceDue = this.SetSafeDateForValue(this.ValueForKey(dictionary, "Next Service Due", true));
            }

            if (dictionary.ContainsKey("Decommissioned Date"))
            {
                equipment.DecommissionedDate = this.SetSafeDateForValue(this.ValueForKey(dictionary, "Decommissioned Date", true));
            }

            if (dictionary.ContainsKey("Decommissioned"))
            {
                equipment.Decommissioned = this.SetSafeBoolForValue(this.ValueForKey(dictionary, "Decommissioned", true));
            }

            if (dictionary.ContainsKey("Unknown Install Date"))
            {
                equipment.UnknownInstallDate = this.SetSafeBoolForValue(this.ValueForKey(dictionary, "Unknown Install Date", true));
            }

            // NOTES
            if (dictionary.ContainsKey("Notes"))
            {
                equipment.Notes = this.ValueForKey(dictionary, "Notes", true);
            }

            // PLANT LOCATION
            if (dictionary.ContainsKey("Plant Location"))
            {
                equipment.PlantLocation = this.ValueForKey(dictionary, "Plant Location", true);
            }

            return equipment;
        }

        private TAddress SiteForValue(string value)
        {
            var addressID = 0;
            // Equals is case-sensitive. A LinkBy that matches neither option leaves addressID at 0
            // when ItemForID is called.
            if (this.ImportOptions.LinkBy.Equals("Site Description"))
            {
                addressID = TAddress.GetIDForDescription(value);
            }
            else if (this.ImportOptions.LinkBy.Equals("Site Reference"))
            {
                addressID = TAddress.GetIDForReference(value);
            }

            return this.ItemForID<TAddress>(addressID, false);
        }

        private TClassification CategoryForValue(string value)
        {
            TClassification returnClassification = null;
            // Used only to supply the parent ID for new category classifications.
            TClassification ecClassification = new TClassification(0, EQUIPMENT_CATEGORY_DESCRIPTION, false);

            // Matching is exact and case-sensitive, so "Boiler" and "boiler" are treated as
            // different categories; Find returns the first match.
            if (this.ClassificationsInMemory.Any(o => o.Description.Equals(value)))
            {
                returnClassification = this.ClassificationsInMemory.Find(o => o.Description.Equals(value));
            }
            else
            {
                returnClassification = new TClassification(ecClassification.ID, value, true);
            }

            // A classification whose ID is 0 or less, such as a newly built one, is replaced by
            // NewDefaultClassification under the same parent ID.
            if (returnClassification == null || returnClassification.ID <= 0)
            {
                returnClassification = this.NewDefaultClassification(ecClassification.ID, value);
            }

            return returnClassification;
        }

        public override int RecordIDForValue(string value)
        {
            // Null or empty values map to 0 without any lookup.
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }

            if (this.ImportOptions.DuplicateField.Equals("Serial"))
            {
                return TEquipment.GetIDForSerial(value);
            }

            return TEquipment.GetIDForReference(value);
        }

        public override void SaveSpecific()
        {
            // Items are handled one at a time in list order: each is updated and then announced
            // through FireItemSavedHandler.
            foreach (var equipment in this.ImportItems)
            {
                equipment.Update();

                this.FireItemSavedHandler(equipment);
            }
        }

        public override void CancelSpecific()
        {
            // Mirrors SaveSpecific: each item is cancelled and then reported through
            // FireItemCanceledHandler.
            foreach (var equipment in this.ImportItems)
            {
                equipment.Cancel();

                this.FireItemCanceledHandler(equipment);
            }
        }

        public override int TotalRecords()
        {
            // Counts items plus in-memory classifications and links; for example, 10 equipment
            // items, 2 categories and 0 links give 12.
            return this.ImportItems.Count + this.ClassificationsInMemory.Count + this.ClassificationLinksInMemory.Count;
        }
    }
}
