/*
 * Represents one row of the country table as a TBase-derived record that holds a two-letter code
 * and a description, and provides the lookups and seeding around it. Instances are filled either
 * by the constructors, which call ReadDatabase once a positive ID is known, or by the list
 * methods. In both cases LoadDataSpecific copies the Code and Description columns into the backing
 * fields. Property setters go through propertyChangeChecks before storing anything. UpdateSpecific
 * writes both columns back through DoUpdate only when something changed or a draft is being saved.
 * InsertDefaults seeds the table by creating and saving one record per ISO 3166-1 alpha-2 code.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.Common;

namespace Garrora.Data
{
    public class TCountry : TBase 
	{
		// Shared database table and object friendly name values, allow foer static access to thesee properties
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TCountry)].DatabaseTable;
		/// <summary>
		/// Both statics are read from TConst.ObjectMetadata using typeof(TCountry) as the key. The
		/// GetObjectFriendlyName and GetDatabaseTableName overrides hand them to TBase. GetList
		/// also builds its SQL from DatabaseTableName, while GetID names the [Country] table
		/// directly.
		/// </summary>
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TCountry)].FriendlyName;
		
        /// <summary>
        /// Chooses which column GetID compares against: code matches [Code] and countryName matches
        /// [Description].
        /// </summary>
        public enum eCountryQueryType
        {
            code,
            countryName
        }

        /// <summary>
        /// Both backing fields stay null until they are set or loaded; the getters turn null into
        /// an empty string.
        /// </summary>
        private string _Description;
        private string _Code;
		
		protected override string GetObjectFriendlyName
		{
			get {return FriendlyName;}
		}

		protected override string GetDatabaseTableName
		{
			get {return DatabaseTableName;}
		}

		[DatabaseFieldName("Description")]
		public string Description
		{
			// Returns "" instead of null, so ToString and callers get a string even for a new,
			// unsaved country.
			get
			{
				if (_Description == null)
					return "";
				else
					return _Description;
			}
			set
			{
				// The value is stored and afterPropertyChanged is called only when
				// propertyChangeChecks accepts the new value. Inside a property setter,
				// GetCurrentMethod().Name is "set_Description", and that is the name passed on.
				if (propertyChangeChecks(this, _Description, value))
				{
					_Description = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		
		/// <summary>
		/// Uses Description, so a country prints as its name, or as "" when no name is set.
		/// </summary>
		public override string ToString()
		{
			return Description;
		}
		
		[DatabaseFieldName("Code")]
		public string Code
		{
			get
			{
				if (_Code == null)
					return "";
				else
					return _Code;
			}
			set
			{
				// Uses the same gate as Description: nothing is stored or reported unless
				// propertyChangeChecks passes, and the reported name is "set_Code".
				if (propertyChangeChecks(this, _Code, value))
				{
					_Code = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		/// <summary>
		/// An ItemID of -1 with eReadOptions.none builds an empty, unread object;
		/// AddDefaultDataItem starts from this form.
		/// </summary>
		public TCountry() : this(-1, eReadOptions.none) {}
		public TCountry(int ItemID, eReadOptions opt) : base(ItemID, opt) 
		{
			// _keepHistory is cleared for every country. The database is read only for a positive
			// ItemID, so 0 or -1 give a blank record.
			_keepHistory = false;
			if (ItemID > 0) ReadDatabase();
		}

        /// <summary>
        /// Starts as an empty object with eReadOptions.Archived, then looks up the ID by code or by
        /// name. When GetID finds nothing it returns 0, so the read is skipped and the object stays
        /// blank.
        /// </summary>
        public TCountry(string countryCode, eCountryQueryType countryQueryType) : this(-1, eReadOptions.Archived)
        {
            ID = GetID(countryCode, countryQueryType);
            // The record is read only when the ID assigned from GetID leaves _ID positive.
            if (_ID > 0) ReadDatabase();
        }

        //=================================================================================
        //	        GetID
        //=================================================================================
        /// <summary>
        /// Attempts to find the country ID of a country given its country code or its country name.
        /// If it can be found a country ID is returned else 0
        /// </summary>
        /// <param name="countryCode">The country code / the country name</param>
        /// <param name="countryQueryType">The type of query to perform</param>
        /// <returns>The countries ID</returns>
        public int GetID(string countryCode, eCountryQueryType countryQueryType)
        {
            // The single argument is quoted and compared with = against either [Description] or
            // [Code]. For example, "GB" with code and "United Kingdom" with countryName both
            // resolve to the same seeded row.
            string sql = "";

            if (countryQueryType == eCountryQueryType.countryName)
                sql = Sql.Format("select ID from [Country] where [Description] = '{0}' ", countryCode);
            else if (countryQueryType == eCountryQueryType.code)
                sql = Sql.Format("select ID from [Country] where [Code] = '{0}' ", countryCode);

            // ExecuteGetFirstValue returns a nullable int. When no row matches there is no value,
            // and the method reports that as 0 rather than throwing.
            int? value = Sql.ExecuteGetFirstValue(sql);

            if (value.HasValue == false)
                return 0;

            return value.Value;
        }
		
		//=================================================================================
		//	        GetList
		//=================================================================================
		public static List<TCountry> GetList() 
		{
			// The 1=1 condition matches every row; any further restriction comes from how
			// Sql.Format expands the {!dad} token.
			return GetList<TCountry>(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
		}

        /// <summary>
        /// Retrieves a list of countries by either code e.g. UK or description e.g. United Kingdom.
        /// </summary>
        /// <param name="codeOrDescription">The code or the description of the country E.G. UK/United Kingdom </param>
        /// <returns>The matching countries</returns>
        public static List<TCountry> GetList(string codeOrDescription)
        {
            // The same argument fills both {1} placeholders, so "GB" matches by code and "United
            // Kingdom" matches by description. If a value equals one row's code and another row's
            // description, both rows are returned.
            return GetList<TCountry>(Sql.Format("select * from {0} where Description = '{1}' OR Code = '{1}' {!dad}", DatabaseTableName, codeOrDescription));
        }
        protected override eDeleteMethod DeleteMethod()
        {
            // Deleting a country archives it instead of removing its row; the code-lookup
            // constructor reads with eReadOptions.Archived.
            return eDeleteMethod.Archive;
        }
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList values = new ArrayList();
            int versionNumber = VersionNumber;
            // Nothing is written unless a property changed or a draft is being saved. In that case
            // both columns are sent together, DoUpdate returns the ID to keep, and any version
            // number it sets through the ref parameter is copied back.
            if (SomethingChanged || isDraft)
            {
                values.Add(new columnInfo("Code", Code));
                values.Add(new columnInfo("Description", Description));
                ID = DoUpdate(values, ref versionNumber, isDraft);
                VersionNumber = versionNumber;
            }
        }
		
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				// The reader's indexer throws IndexOutOfRangeException for a column it does not
				// have, and the catch passes the message to MissingColumnError along with the
				// table name. Because Code is read first, a missing Code column also leaves
				// Description unloaded.
				_Code = AssignValue(_Code, dr["Code"]);
				_Description = AssignValue(_Description, dr["Description"]);
			}
			catch (IndexOutOfRangeException e)
			{
				MissingColumnError(DatabaseTableName, e.Message);
			}
		}

        //=================================================================================
        //	        AddDefaultDataItem
        //=================================================================================
        private static void AddDefaultDataItem(string code, string desc)
        {
            // The empty object is passed to Add before Code and Description are set, and Update
            // then writes them. No lookup is done first, so an existing code is not detected here.
            TCountry obj = new TCountry();
            obj.Add();
            obj.Code = code;
            obj.Description = desc;
            obj.Update();
        }

        //=================================================================================
        // Call to insert the default countries.
        //=================================================================================
        public static void InsertDefaults()
        {
            // Seeds one record per entry, in alphabetical order of ISO 3166-1 alpha-2 code. Each
            // call runs its own Add and Update, and nothing here checks whether a code already
            // exists before adding it.
            AddDefaultDataItem("AD", "Andorra");
            AddDefaultDataItem("AE", "United Arab Emirates");
            AddDefaultDataItem("AF", "Afghanistan");
            AddDefaultDataItem("AG", "Antigua and Barbuda");
            AddDefaultDataItem("AI", "Anguilla");
            AddDefaultDataItem("AL", "Albania");
            AddDefaultDataItem("AM", "Armenia");
            AddDefaultDataItem("AO", "Angola");
            AddDefaultDataItem("AQ", "Antarctica");
            AddDefaultDataItem("AR", "Argentina");
            AddDefaultDataItem("AS", "American Samoa");
            AddDefaultDataItem("AT", "Austria");
            AddDefaultDataItem("AU", "Australia");
            AddDefaultDataItem("AW", "Aruba");
            AddDefaultDataItem("AX", "Åland Islands");
            AddDefaultDataItem("AZ", "Azerbaijan");
            AddDefaultDataItem("BA", "Bosnia and Herzegovina");
            AddDefaultDataItem("BB", "Barbados");
            AddDefaultDataItem("BD", "Bangladesh");
            AddDefaultDataItem("BE", "Belgium");
            AddDefaultDataItem("BF", "Burkina Faso");
            AddDefaultDataItem("BG", "Bulgaria");
            AddDefaultDataItem("BH", "Bahrain");
            AddDefaultDataItem("BI", "Burundi");
            AddDefaultDataItem("BJ", "Benin");
            AddDefaultDataItem("BL", "Saint Barthélemy");
            AddDefaultDataItem("BM", "Bermuda");
            AddDefaultDataItem("BN", "Brunei Darussalam");
            AddDefaultDataItem("BO", "Bolivia, Plurinational State of");
            AddDefaultDataItem("BQ", "Bonaire, Sint Eustatius and Saba");
            AddDefaultDataItem("BR", "Brazil");
            AddDefaultDataItem("BS", "Bahamas");
            AddDefaultDataItem("BT", "Bhutan");
            AddDefaultDataItem("BV", "Bouvet Island");
            AddDefaultDataItem("BW", "Botswana");
            AddDefaultDataItem("BY", "Belarus");
            AddDefaultDataItem("BZ", "Belize");
            AddDefaultDataItem("CA", "Canada");
            AddDefaultDataItem("CC", "Cocos (Keeling) Islands");
            AddDefaultDataItem("CD", "Congo, the Democratic Republic of the");
            AddDefaultDataItem("CF", "Central African Republic");
            AddDefaultDataItem("CG", "Congo");
            AddDefaultDataItem("CH", "Switzerland");
            AddDefaultDataItem("CI", "Côte d'Ivoire");
            AddDefaultDataItem("CK", "Cook Islands");
            AddDefaultDataItem("CL", "Chile");
            AddDefaultDataItem("CM", "Cameroon");
            AddDefaultDataItem("CN", "China");
            AddDefaultDataItem("CO", "Colombia");
            AddDefaultDataItem("CR", "Costa Rica");
            AddDefaultDataItem("CU", "Cuba");
            AddDefaultDataItem("CV", "Cape Verde");
            AddDefaultDataItem("CW", "Curaçao");
            AddDefaultDataItem("CX", "Christmas Island");
            AddDefaultDataItem("CY", "Cyprus");
            AddDefaultDataItem("CZ", "Czech Republic");
            AddDefaultDataItem("DE", "Germany");
            AddDefaultDataItem("DJ", "Djibouti");
            AddDefaultDataItem("DK", "Denmark");
            AddDefaultDataItem("DM", "Dominica");
            AddDefaultDataItem("DO", "Dominican Republic");
            AddDefaultDataItem("DZ", "Algeria");
            AddDefaultDataItem("EC", "Ecuador");
            AddDefaultDataItem("EE", "Estonia");
            AddDefaultDataItem("EG", "Egypt");
            AddDefaultDataItem("EH", "Western Sahara");
            AddDefaultDataItem("ER", "Eritrea");
            AddDefaultDataItem("ES", "Spain");
            AddDefaultDataItem("ET", "Ethiopia");
            AddDefaultDataItem("FI", "Finland");
            AddDefaultDataItem("FJ", "Fiji");
            AddDefaultDataItem("FK", "Falkland Islands (Malvinas)");
            AddDefaultDataItem("FM", "Micronesia, Federated States of");
            AddDefaultDataItem("FO", "Faroe Islands");
            AddDefaultDataItem("FR", "France");
            AddDefaultDataItem("GA", "Gabon");
            // United Kingdom is seeded under GB, so GetList("GB") or GetList("United Kingdom")
            // finds this row, and a GetID lookup by code needs "GB".
            AddDefaultDataItem("GB", "United Kingdom");
            AddDefaultDataItem("GD", "Grenada");
            AddDefaultDataItem("GE", "Georgia");
            AddDefaultDataItem("GF", "French Guiana");
            AddDefaultDataItem("GG", "Guernsey");
            AddDefaultDataItem("GH", "Ghana");
            AddDefaultDataItem("GI", "Gibraltar");
            AddDefaultDataItem("GL", "Greenland");
            AddDefaultDataItem("GM", "Gambia");
            AddDefaultDataItem("GN", "Guinea");
            AddDefaultDataItem("GP", "Guadeloupe");
            AddDefaultDataItem("GQ", "Equatorial Guinea");
            AddDefaultDataItem("GR", "Greece");
            AddDefaultDataItem("GS", "South Georgia and the South Sandwich Islands");
            AddDefaultDataItem("GT", "Guatemala");
            AddDefaultDataItem("GU", "Guam");
            AddDefaultDataItem("GW", "Guinea-Bissau");
            AddDefaultDataItem("GY", "Guyana");
            AddDefaultDataItem("HK", "Hong Kong");
            AddDefaultDataItem("HM", "Heard Island and McDonald Islands");
            AddDefaultDataItem("HN", "Honduras");
            AddDefaultDataItem("HR", "Croatia");
            AddDefaultDataItem("HT", "Haiti");
            AddDefaultDataItem("HU", "Hungary");
            AddDefaultDataItem("ID", "Indonesia");
            AddDefaultDataItem("IE", "Ireland");
            AddDefaultDataItem("IL", "Israel");
            AddDefaultDataItem("IM", "Isle of Man");
            AddDefaultDataItem("IN", "India");
            AddDefaultDataItem("IO", "British Indian Ocean Territory");
            AddDefaultDataItem("IQ", "Iraq");
            AddDefaultDataItem("IR", "Iran, Islamic Republic of");
            AddDefaultDataItem("IS", "Iceland");
            AddDefaultDataItem("IT", "Italy");
            AddDefaultDataItem("JE", "Jersey");
            AddDefaultDataItem("JM", "Jamaica");
            AddDefaultDataItem("JO", "Jordan");
            AddDefaultDataItem("JP", "Japan");
            AddDefaultDataItem("KE", "Kenya");
            AddDefaultDataItem("KG", "Kyrgyzstan");
            AddDefaultDataItem("KH", "Cambodia");
            AddDefaultDataItem("KI", "Kiribati");
            AddDefaultDataItem("KM", "Comoros");
            AddDefaultDataItem("KN", "Saint Kitts and Nevis");
            // The two Korea entries differ only after the comma. A description lookup compares the
            // whole text with =, so it must give the full name to pick one; "Korea" alone matches
            // neither.
            AddDefaultDataItem("KP", "Korea, Democratic People's Republic of");
            AddDefaultDataItem("KR", "Korea, Republic of");
            AddDefaultDataItem("KW", "Kuwait");
            AddDefaultDataItem("KY", "Cayman Islands");
            AddDefaultDataItem("KZ", "Kazakhstan");
            AddDefaultDataItem("LA", "Lao People's Democratic Republic");
            AddDefaultDataItem("LB", "Lebanon");
            AddDefaultDataItem("LC", "Saint Lucia");
            AddDefaultDataItem("LI", "Liechtenstein");
            AddDefaultDataItem("LK", "Sri Lanka");
            AddDefaultDataItem("LR", "Liberia");
            AddDefaultDataItem("LS", "Lesotho");
            AddDefaultDataItem("LT", "Lithuania");
            AddDefaultDataItem("LU", "Luxembourg");
            AddDefaultDataItem("LV", "Latvia");
            AddDefaultDataItem("LY", "Libyan Arab Jamahiriya");
            AddDefaultDataItem("MA", "Morocco");
            AddDefaultDataItem("MC", "Monaco");
            AddDefaultDataItem("MD", "Moldova, Republic of");
            AddDefaultDataItem("ME", "Montenegro");
            AddDefaultDataItem("MF", "Saint Martin (French part)");
            AddDefaultDataItem("MG", "Madagascar");
            AddDefaultDataItem("MH", "Marshall Islands");
            AddDefaultDataItem("MK", "Macedonia, the former Yugoslav Republic of");
            AddDefaultDataItem("ML", "Mali");
            AddDefaultDataItem("MM", "Myanmar");
            AddDefaultDataItem("MN", "Mongolia");
            AddDefaultDataItem("MO", "Macao");
            AddDefaultDataItem("MP", "Northern Mariana Islands");
            AddDefaultDataItem("MQ", "Martinique");
            AddDefaultDataItem("MR", "Mauritania");
            AddDefaultDataItem("MS", "Montserrat");
            AddDefaultDataItem("MT", "Malta");
            AddDefaultDataItem("MU", "Mauritius");
            AddDefaultDataItem("MV", "Maldives");
            AddDefaultDataItem("MW", "Malawi");
            AddDefaultDataItem("MX", "Mexico");
            AddDefaultDataItem("MY", "Malaysia");
            AddDefaultDataItem("MZ", "Mozambique");
            AddDefaultDataItem("NA", "Namibia");
            AddDefaultDataItem("NC", "New Caledonia");
            AddDefaultDataItem("NE", "Niger");
            AddDefaultDataItem("NF", "Norfolk Island");
            AddDefaultDataItem("NG", "Nigeria");
            AddDefaultDataItem("NI", "Nicaragua");
            AddDefaultDataItem("NL", "Netherlands");
            AddDefaultDataItem("NO", "Norway");
            AddDefaultDataItem("NP", "Nepal");
            AddDefaultDataItem("NR", "Nauru");
            AddDefaultDataItem("NU", "Niue");
            AddDefaultDataItem("NZ", "New Zealand");
            AddDefaultDataItem("OM", "Oman");
            AddDefaultDataItem("PA", "Panama");
            AddDefaultDataItem("PE", "Peru");
            AddDefaultDataItem("PF", "French Polynesia");
            AddDefaultDataItem("PG", "Papua New Guinea");
            AddDefaultDataItem("PH", "Philippines");
            AddDefaultDataItem("PK", "Pakistan");
            AddDefaultDataItem("PL", "Poland");
            AddDefaultDataItem("PM", "Saint Pierre and Miquelon");
            AddDefaultDataItem("PN", "Pitcairn");
            AddDefaultDataItem("PR", "Puerto Rico");
            AddDefaultDataItem("PS", "Palestinian Territory, Occupied");
            AddDefaultDataItem("PT", "Portugal");
            AddDefaultDataItem("PW", "Palau");
            AddDefaultDataItem("PY", "Paraguay");
            AddDefaultDataItem("QA", "Qatar");
            AddDefaultDataItem("RE", "Réunion");
            AddDefaultDataItem("RO", "Romania");
            AddDefaultDataItem("RS", "Serbia");
            AddDefaultDataItem("RU", "Russian Federation");
            AddDefaultDataItem("RW", "Rwanda");
            AddDefaultDataItem("SA", "Saudi Arabia");
            AddDefaultDataItem("SB", "Solomon Islands");
            AddDefaultDataItem("SC", "Seychelles");
            AddDefaultDataItem("SD", "Sudan");
            AddDefaultDataItem("SE", "Sweden");
            AddDefaultDataItem("SG", "Singapore");
            AddDefaultDataItem("SH", "Saint Helena, Ascension and Tristan da Cunha");
            AddDefaultDataItem("SI", "Slovenia");
            AddDefaultDataItem("SJ", "Svalbard and Jan Mayen");
            AddDefaultDataItem("SK", "Slovakia");
            AddDefaultDataItem("SL", "Sierra Leone");
            AddDefaultDataItem("SM", "San Marino");
            AddDefaultDataItem("SN", "Senegal");
            AddDefaultDataItem("SO", "Somalia");
            AddDefaultDataItem("SR", "Suriname");
            AddDefaultDataItem("SS", "South Sudan");
            AddDefaultDataItem("ST", "Sao Tome and Principe");
            AddDefaultDataItem("SV", "El Salvador");
            AddDefaultDataItem("SX", "Sint Maarten (Dutch part)");
            AddDefaultDataItem("SY", "Syrian Arab Republic");
            AddDefaultDataItem("SZ", "Swaziland");
            AddDefaultDataItem("TC", "Turks and Caicos Islands");
            AddDefaultDataItem("TD", "Chad");
            AddDefaultDataItem("TF", "French Southern Territories");
            AddDefaultDataItem("TG", "Togo");
            AddDefaultDataItem("TH", "Thailand");
            AddDefaultDataItem("TJ", "Tajikistan");
            AddDefaultDataItem("TK", "Tokelau");
            AddDefaultDataItem("TL", "Timor-Leste");
            AddDefaultDataItem("TM", "Turkmenistan");
            AddDefaultDataItem("TN", "Tunisia");
            AddDefaultDataItem("TO", "Tonga");
            AddDefaultDataItem("TR", "Turkey");
            AddDefaultDataItem("TT", "Trinidad and Tobago");
            AddDefaultDataItem("TV", "Tuvalu");
            AddDefaultDataItem("TW", "Taiwan, Province of China");
            AddDefaultDataItem("TZ", "Tanzania, United Republic of");
            AddDefaultDataItem("UA", "Ukraine");
            AddDefaultDataItem("UG", "Uganda");
            AddDefaultDataItem("UM", "United States Minor Outlying Islands");
            // US and UM are separate rows; GetList("US") matches only the code US, because the
            // comparison uses = and not a prefix match.
            AddDefaultDataItem("US", "United States");
            AddDefaultDataItem("UY", "Uruguay");
            AddDefaultDataItem("UZ", "Uzbekistan");
            AddDefaultDataItem("VA", "Holy See (Vatican City State)");
            AddDefaultDataItem("VC", "Saint Vincent and the Grenadines");
            AddDefaultDataItem("VE", "Venezuela, Bolivarian Republic of");
            AddDefaultDataItem("VG", "Virgin Islands, British");
            AddDefaultDataItem("VI", "Virgin Islands, U.S.");
            AddDefaultDataItem("VN", "Viet Nam");
            AddDefaultDataItem("VU", "Vanuatu");
            AddDefaultDataItem("WF", "Wallis and Futuna");
            AddDefaultDataItem("WS", "Samoa");
            AddDefaultDataItem("YE", "Yemen");
            AddDefaultDataItem("YT", "Mayotte");
            AddDefaultDataItem("ZA", "South Africa");
            AddDefaultDataItem("ZM", "Zambia");
            // Each entry is saved by its own Update. If a call throws part way through, the
            // entries before it have already been passed to Update.
            AddDefaultDataItem("ZW", "Zimbabwe");
        }
	}
}
