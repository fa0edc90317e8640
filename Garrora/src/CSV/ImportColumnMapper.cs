/*
 * Translates between user column names and original column names for a CSV import, using a list of
 * Mapping entries searched in either direction. A lookup falls back to an empty string when no
 * mapping matches, or to null for converters. When several entries match, the first in list order
 * wins.
 */
using System;
using System.Collections.Generic;

namespace Garrora.CSV
{
    public class ImportColumnMapper
    {
        public string Name { get; set; }
        /// <summary>
        /// The setter is private, so this stays the list created in the constructor, while callers
        /// can still add or remove entries in it.
        /// </summary>
        public List<Mapping> Mappings { get; private set; }
        public List<string> LinkFields { get; set; }

        public ImportColumnMapper()
        {
            this.Mappings = new List<Mapping>();
            this.LinkFields = new List<string>();
        }

        public string GetOriginalColumn(string userColumn)
        {
            // Exists and Find each scan the list, so a lookup walks the mappings twice; string ==
            // compares ordinally and is case-sensitive.
            if (this.Mappings.Exists(o => o.UserColumName == userColumn))
            {
                return this.Mappings.Find(o => o.UserColumName == userColumn).OriginalColumName;
            }
            else
            {
                return string.Empty;
            }
        }

        public string GetUserColumn(string OriginalColumn)
        {
            if (this.Mappings.Exists(o => o.OriginalColumName == OriginalColumn))
            {
                return this.Mappings.Find(o => o.OriginalColumName == OriginalColumn).UserColumName;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the matched entry's own Converters list, so the caller's changes show up in the
        /// mapping. A null result means no mapping matched, but a matched mapping whose Converters
        /// is null also gives null.
        /// </summary>
        public List<Tuple<string, string>> GetValueConverters(string userColumn)
        {
            if (this.Mappings.Exists(o => o.UserColumName == userColumn))
            {
                return this.Mappings.Find(o => o.UserColumName == userColumn).Converters;
            }
            else
            {
                return null;
            }
        }
    }

    public class Mapping
    {
        public string OriginalColumName { get; set; }
        public string UserColumName { get; set; }
        public List<Tuple<string, string>> Converters { get; set; }
    }


}
