/*
 * Looks up UK addresses for a postcode through the PostCoder library and turns its delimited
 * output into PostCoderAddress records, then into TAddress fields. The constructor checks licence
 * mode, product level and days remaining, and maps missing-install errors to
 * PostcoderNotInstalledException. It then fetches a '|' separated list for the postcode.
 * AddressesListForPartialPostcode splits that list and passes each entry to FormatAddress, which
 * uses the Level found by the constructor to choose the field layout. Results end up in
 * AddressList. PopulateTAddress copies one chosen result into a Garrora TAddress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using postcodesoftware;
using System.IO;
using Garrora.Data;

namespace Garrora.PostCode
{
    public class TPostCode
    {
        /// <summary>
        /// Thrown when the PostCoder library cannot be found, or when its database cannot be
        /// opened.
        /// </summary>
        public class PostcoderNotInstalledException: System.Exception
        {
            public PostcoderNotInstalledException() : base() { }
        }
        /// <summary>
        /// Thrown when check_product reports 0, meaning no product record.
        /// </summary>
        public class PostcoderNotRegisteredException : System.Exception
        {
            public PostcoderNotRegisteredException() : base() { }
        }
        /// <summary>
        /// Thrown when days_remaining returns zero or less.
        /// </summary>
        public class PostcoderExpiredException : System.Exception
        {
            public PostcoderExpiredException() : base() { }
        }

        /// <summary>
        /// Library handle created in the constructor and used for every check and lookup it makes.
        /// </summary>
        private Address addressobj;
        public string AddressUnformated { get; private set; }
        /// <summary>
        /// "Demo" or "Full" from checkmode; stays null for any other return value.
        /// </summary>
        public string Mode { get; private set; }
        /// <summary>
        /// "Street Level" or "Premises Level". FormatAddress branches on these exact strings, so
        /// any other value makes it return an address holding only its defaults.
        /// </summary>
        public string Level { get; private set; }
        public int DaysLeft { get; private set; }
        
        public PostCoderAddress PostCodeAddress;

        public static void PopulateTAddress(TAddress garroraAddress, TPostCode.PostCoderAddress pcAddress)
        {
            // Each line maps null to "" and trims other values. Street-level results never set
            // AddressLine2 or AddressLine3, so those come through as "".
            if (pcAddress.AddressLine1 == null)
            {
                garroraAddress.Line1 = "";
            }
            else
            {
            garroraAddress.Line1 = pcAddress.AddressLine1.Trim();
            }
            if (pcAddress.AddressLine2 == null)
            {
                garroraAddress.Line2 = "";
            }
            else
            {
                garroraAddress.Line2 = pcAddress.AddressLine2.Trim();
            }
            if (pcAddress.AddressLine3 == null)
            {
                garroraAddress.Line3 = "";
            }
            else
            {
                garroraAddress.Line3 = pcAddress.AddressLine3.Trim();
            }
            if (pcAddress.Town == null)
            {
                garroraAddress.Town = "";
            }
            else
            {
                garroraAddress.Town = pcAddress.Town.Trim();
            }
            if (pcAddress.County == null)
            {
                garroraAddress.County = "";
            }
            else
            {
                garroraAddress.County = pcAddress.County.Trim();
            }
            if (pcAddress.PostCode == null)
            {
                garroraAddress.Postcode = "";
            }
            else
            {
                garroraAddress.Postcode = pcAddress.PostCode.Trim();
            }
            // The country code is always "GB", whatever the source data.
            garroraAddress.CountryCode = "GB";               
        }
            /// List of addresses created by the functions below
            public List<PostCoderAddress> AddressList { get; set; }

        //Builds the address list from a '|' separated list of unformatted addresses
        public List<PostCoderAddress> AddressesListForPartialPostcode(string TempAddressList)
        {
            // A new list replaces the old one on every call, so earlier results are discarded. A
            // null input throws NullReferenceException at the ToString call below.
            AddressList = new List<PostCoderAddress>();
            string[] addresses = TempAddressList.ToString().Split('|');
            for (int k = 0; k < addresses.Length; k++)
            {
                PostCoderAddress tempaddr = new PostCoderAddress();                
                    tempaddr.AddressUnformated = addresses[k];
                // Empty pieces are skipped. For example, "a|b|" or "a||b" yields two addresses,
                // not three.
                if (tempaddr.AddressUnformated != "")
                {
                    tempaddr = FormatAddress(tempaddr.AddressUnformated);
                    AddressList.Add(tempaddr);
                }
     
            } 
            return AddressList;
        }

        /// <summary>
        /// Order matters: mode, then product level, then expiry, then postcode check, then lookup.
        /// Level must be set before AddressesListForPartialPostcode runs, because FormatAddress
        /// reads it. If the library returns "error No addresses found", AddressList is never
        /// assigned and stays at its previous value, null for a fresh object.
        /// </summary>
        public TPostCode(string PostCode)
        {
            try
            {
                addressobj = new Address();
                PostCodeAddress = new PostCoderAddress();
                
                //Check if it is demo or full version
                int temp = addressobj.checkmode();
              
                if (temp == 1)
                {
                    Mode = "Demo";
                }
                else if (temp == 2)
                {
                    Mode = "Full";
                }

                //Check if postcoder product record exists on this machine?
                temp = addressobj.check_product();
                // A product value other than 0, 1 or 2 leaves Level null. In that case neither
                // lookup branch below runs, and AddressList is not filled.
                if (temp == 0)
                {
                    //PostCoder postcode is not registered
                    throw new PostcoderNotRegisteredException();
                }
                else if (temp == 1)
                {
                    //PostCoder file-database
                    Level = "Street Level";
                }
                else if (temp == 2)
                {
                    //PostCoder-premises-file-database
                    Level = "Premises Level";
                }

                DaysLeft = addressobj.days_remaining();
                if (DaysLeft <= 0)
                {
                    //PostCoder has expired
                    throw new PostcoderExpiredException();
                }
               
                IsValidUKPostCode(PostCode);
                
                // A NullReferenceException during lookup or formatting is swallowed. AddressList
                // then keeps whatever was built before the failure, or stays null.
                try
                {
                    if (Level == "Street Level")
                    {
                        string TempAddressList = addressobj.Get_address_list_postcode(PostCode, "", "");
                        if (TempAddressList != "error No addresses found")  
                        {
                            AddressesListForPartialPostcode(TempAddressList);
                        }
                    }
                    else if (Level == "Premises Level")
                    {
                        string TempAddressList = addressobj.Get_address_list_postcode_premises(PostCode, "", "");
                        if (TempAddressList != "error No addresses found")
                        {
                            AddressesListForPartialPostcode(TempAddressList);
                        }
                    }
                }
                catch (NullReferenceException) { }
            }
            catch (FileNotFoundException)
            {
                //PostCoder is not installed
                throw new PostcoderNotInstalledException();
            }
            catch (Exception ex)
            {
                // A database-open failure is audited as Information and reported the same way as a
                // missing install.
                if (ex.Message.Contains("Cannot open database"))
                {
                    Garrora.Data.TAudit.RemoteWrite(TConst.eRemoteAuditType.Information, "Outlook exception handled neatly by TfrmMain.OutlookSyncFeedback - " + ex.Message);
                    throw new PostcoderNotInstalledException();
                }
                else
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Also overwrites the object-level AddressUnformated, so after a list build it holds the
        /// last entry processed.
        /// </summary>
        private PostCoderAddress FormatAddress(string UnformattedAddress)
        {
            AddressUnformated = UnformattedAddress;           
            string[] AddressData = AddressUnformated.Split(';');            

            PostCoderAddress FormattedAddress = new PostCoderAddress();
            FormattedAddress.BuildingNumber = null;
            FormattedAddress.BuildingName = "";
            FormattedAddress.CompanyName = "";
            

            int AddressPointer;

            //Logic for premise mode
            if (Level == "Premises Level")
            {
                // Field 0 holds premise data as "number-or-name/building-name". For example,
                // "12/Rose Cottage" gives BuildingNumber 12 and BuildingName "Rose Cottage". "Acme
                // Ltd" gives CompanyName "Acme Ltd" and no number.
                string[] premise_info = AddressData[0].Split('/');
                if(premise_info.Length > 0)
                {
                    string premise_no_or_name = premise_info[0];
                    short premise_no;
                    // Parsing uses short, so a number such as 40000 fails to parse and is stored
                    // as CompanyName instead.
                    if(short.TryParse(premise_no_or_name, out premise_no))
                    {
                        FormattedAddress.BuildingNumber = premise_no;
                    }
                    else
                    {
                        FormattedAddress.CompanyName = premise_no_or_name;
                    }
                    if(premise_info.Length > 1)
                    {
                        FormattedAddress.BuildingName = premise_info[1];
                    }
                }
                FormattedAddress.PremiseData = AddressData[0];
                // Premises entries need at least 11 ';' fields, indexes 0 to 10. Fewer raise
                // IndexOutOfRangeException.
                AddressPointer = 1;
                FormattedAddress.DependantThroughfare = AddressData[AddressPointer];
                AddressPointer++;
                FormattedAddress.DependantThroughfareDescriptor = AddressData[AddressPointer];
                AddressPointer++;
                FormattedAddress.Throughfare = AddressData[AddressPointer];
                AddressPointer++;
                FormattedAddress.ThroughfareDescriptor = AddressData[AddressPointer];
                AddressPointer++;
                FormattedAddress.DoubleDependantLocality = AddressData[AddressPointer];
                AddressPointer++;
                FormattedAddress.DependantLocality = AddressData[AddressPointer];
                AddressPointer++;
                FormattedAddress.Town = AddressData[AddressPointer];
                AddressPointer++;
                FormattedAddress.County = AddressData[AddressPointer];
                AddressPointer++;
                FormattedAddress.PostCode = AddressData[AddressPointer];
                AddressPointer++;
                
                if (FormattedAddress.PostCode != "")
                {
                    // Puts a space before the last three characters: "SW1A1AA" becomes "SW1A 1AA".
                    // A postcode shorter than three characters makes Insert throw
                    // ArgumentOutOfRangeException.
                    FormattedAddress.PostCode = FormattedAddress.PostCode.Insert((FormattedAddress.PostCode.Length - 3), " ");
                }

                // Field 10 is "0" or "1". Any other value leaves CountyRequired null.
                if (AddressData[AddressPointer] == "0")
                {
                    FormattedAddress.CountyRequired = "No";
                }
                else if (AddressData[AddressPointer] == "1")
                {
                    FormattedAddress.CountyRequired = "Yes";
                }

                // Line layout depends on which of number and building name are present. For
                // example, number 12 with no name gives Line1 "12 High Street". With a name, the
                // name becomes Line1 and the two localities are joined into Line3. Without a number,
                // CompanyName leads the street line.
                if( FormattedAddress.BuildingNumber.HasValue && FormattedAddress.BuildingName == "")
                {
                    FormattedAddress.AddressLine1 = FormattedAddress.BuildingNumber + " " + FormattedAddress.Throughfare + " " + FormattedAddress.ThroughfareDescriptor;
                    FormattedAddress.AddressLine2 = FormattedAddress.DoubleDependantLocality;
                    FormattedAddress.AddressLine3 = FormattedAddress.DependantLocality;
                }
                else if( FormattedAddress.BuildingNumber.HasValue && FormattedAddress.BuildingName != "")
                {
                    FormattedAddress.AddressLine1 = FormattedAddress.BuildingName;
                    FormattedAddress.AddressLine2 = FormattedAddress.BuildingNumber + " " + FormattedAddress.Throughfare + " " + FormattedAddress.ThroughfareDescriptor;
                    FormattedAddress.AddressLine3 = FormattedAddress.DoubleDependantLocality + " " + FormattedAddress.DependantLocality;
                }
                else if( !FormattedAddress.BuildingNumber.HasValue && FormattedAddress.BuildingName != "")
                {
                    FormattedAddress.AddressLine1 = FormattedAddress.BuildingName;
                    // TrimStart removes the leading space left by an empty CompanyName, so "" + "
                    // High Street" becomes "High Street".
                    FormattedAddress.AddressLine2 = (FormattedAddress.CompanyName + " " + FormattedAddress.Throughfare + " " + FormattedAddress.ThroughfareDescriptor).TrimStart();
                    FormattedAddress.AddressLine3 = FormattedAddress.DoubleDependantLocality + " " + FormattedAddress.DependantLocality;
                }
                else
                {
                    FormattedAddress.AddressLine1 = (FormattedAddress.CompanyName + " " + FormattedAddress.Throughfare + " " + FormattedAddress.ThroughfareDescriptor).TrimStart();
                    FormattedAddress.AddressLine2 = FormattedAddress.DoubleDependantLocality;
                    FormattedAddress.AddressLine3 = FormattedAddress.DependantLocality;
                }
            }

            //Logic for the street mode
            else if (Level == "Street Level")
            {
                // Street entries need at least 9 fields. Line1 joins fields 3 and 4, and fields 1,
                // 2, 5 and 6 are not used. Company, building and locality fields keep their
                // defaults.
                FormattedAddress.PostCode = AddressData[0].Trim();
                if (FormattedAddress.PostCode != "")
                {
                    FormattedAddress.PostCode = FormattedAddress.PostCode.Insert((FormattedAddress.PostCode.Length - 3), " ");
                }

                FormattedAddress.AddressLine1 = AddressData[3] + " " + AddressData[4];
                FormattedAddress.Town = AddressData[7];
                FormattedAddress.County = AddressData[8];
            }
            return FormattedAddress;
        }
        
        /// <summary>
        /// Matches an outward code of two to four characters from restricted letter and digit sets,
        /// then one or two spaces, then a digit and two letters. The literal "GIR 0AA" is allowed
        /// as a separate alternative. For example, "SW1A 1AA" matches, but "SW1A1AA" does not,
        /// because a space is required.
        /// </summary>
        public bool IsValidUKPostCode(string addr)
        {
            System.Text.RegularExpressions.Regex UKpostcdfmtPattern = new System.Text.RegularExpressions.Regex(@"^([A-PR-UWYZ0-9][A-HK-Y0-9][AEHMNPRTVXY0-9]?[ABEHMNPRVWXY0-9]? {1,2}[0-9][ABD-HJLN-UW-Z]{2}|GIR 0AA)$");
            return UKpostcdfmtPattern.Match(addr).Success;
        }
        /// <summary>
        /// One parsed address. FormatAddress fills the raw parts, and AddressLine1 to AddressLine3
        /// hold the assembled display lines.
        /// </summary>
        public class PostCoderAddress
        {
            public string CompanyName { get; set; }
            public string BuildingName { get; set; }
            /// <summary>
            /// Nullable: null when the premise field is not a short number, and always null for
            /// street-level results.
            /// </summary>
            public int? BuildingNumber { get; set; }
            public string AddressLine1 { get; set; }
            public string AddressLine2 { get; set; }
            public string AddressLine3 { get; set; }

            public string PremiseData { get; set; }
            public string DependantThroughfare { get; set; }
            public string DependantThroughfareDescriptor { get; set; }
            public string Throughfare { get; set; } //Street name
            public string ThroughfareDescriptor { get; set; } //Street type (eg road, lane, street, etc)
            public string DoubleDependantLocality { get; set; }
            public string DependantLocality { get; set; }
            public string Town { get; set; }
            public string County { get; set; }
            public string PostCode { get; set; }
            public string CountyRequired { get; set; } //determines whether a county is required or not
            public string AddressUnformated{ get; set; }
        }
    }
}
