// Stand-in for the Postcoder address lookup component (postcodesoftware.Address): the vendor
// component and its address database can't be had here. Its address data is a local text file
// named by the appSetting "PostcoderDataFile" (default postcoder.dat beside the program), one
// address record a line in the component's ';'-separated layout (the postcode, without its
// space, first in a street record and tenth in a premises record). No product record is registered on this machine:
// check_product answers 0 (not registered) and days_remaining 0, so the caller's licence checks
// stay in force; the lookups search the data file.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace postcodesoftware
{
    public class Address
    {
        private const string NoMatch = "error No addresses found";
        private readonly string dataFile;

        /// <summary>
        /// Throws FileNotFoundException when the address data isn't installed.
        /// </summary>
        public Address()
        {
            dataFile = ConfigurationManager.AppSettings["PostcoderDataFile"];
            if (string.IsNullOrEmpty(dataFile))
            {
                dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "postcoder.dat");
            }
            if (!File.Exists(dataFile))
            {
                throw new FileNotFoundException("The Postcoder address data is not installed.", dataFile);
            }
        }

        /// <summary>1 for a demonstration copy, 2 for a full one: without a registration, demo.</summary>
        public int checkmode()
        {
            return 1;
        }

        /// <summary>0: no product registered, 1: street level, 2: premises level.</summary>
        public int check_product()
        {
            return 0;
        }

        /// <summary>Days left on the registration: none without one.</summary>
        public int days_remaining()
        {
            return 0;
        }

        /// <summary>Street-level records for the postcode, '|'-separated.</summary>
        public string Get_address_list_postcode(string postcode, string premise, string street)
        {
            return Find(postcode, 0);
        }

        /// <summary>Premises-level records for the postcode, '|'-separated.</summary>
        public string Get_address_list_postcode_premises(string postcode, string premise, string street)
        {
            return Find(postcode, 9);
        }

        /// <summary>
        /// The records whose postcode field (at the given position) starts with the postcode
        /// asked for, spaces and case ignored, so a partial postcode lists its whole district.
        /// </summary>
        private string Find(string postcode, int postcodeField)
        {
            string wanted = Normalise(postcode);
            if (wanted.Length == 0)
            {
                return NoMatch;
            }
            List<string> found = File.ReadLines(dataFile)
                .Where(line => line.Trim().Length > 0)
                .Where(line =>
                {
                    string[] fields = line.Split(';');
                    return fields.Length > postcodeField && Normalise(fields[postcodeField]).StartsWith(wanted, StringComparison.Ordinal);
                })
                .ToList();
            return found.Count == 0 ? NoMatch : string.Join("|", found);
        }

        private static string Normalise(string postcode)
        {
            return (postcode ?? "").Replace(" ", "").ToUpperInvariant();
        }
    }
}
