/*
 * Represents one address row: it loads the row's columns, links its related records, and builds
 * display text from them. LoadDataSpecific copies the plain columns from a data reader into the
 * properties. BuildResultSpecific attaches the related company, contact links, contact items,
 * classification links, notes and current version, then splits ContactItemDisplaySerialization
 * into three display slots. Most derived getters compute their value on first read and keep it
 * behind a *_CACHED flag that no code in this class clears, so they should be read only after both
 * load steps have run.
 */
namespace Garrora.Data.X
{
	#region Using

	using System.Collections;
	using System.Collections.Generic;
	using System.Data.Common;
	using System.Text;
	using Garrora.Search;
	using Garrora.ReportClasses;
using Garrora.Data.X.Interfaces;

	#endregion

	public class XAddress : XBase, IXClassifications
	{
		/// <summary>
		/// The table name comes from the metadata entry keyed by typeof(TAddress), not by this
		/// class's own type.
		/// </summary>
		protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TAddress)].DatabaseTable; } }

		/// <summary>
		/// Passes every argument unchanged to the generic XBase.RunReport, using XAddress as the
		/// type argument so the report runs over address records.
		/// </summary>
		public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
		{
			return XBase.RunReport<XAddress>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
		}

		/// <summary>
		/// Returns a new TAddressSearch on every call; no instance is shared between callers.
		/// </summary>
		public override TSearch GetSearchObject()
		{
			return new TAddressSearch();
		}

		/// <summary>
		/// Always returns eClassificationTableName.Address, the same table named in the
		/// XFoxyClassificationContainer attribute on ClassificationContainer.
		/// </summary>
		public eClassificationTableName ClassificationTable
		{
			get
			{				
				return eClassificationTableName.Address;
			}
		}

		/// <summary>
		/// The dependency attribute lists the ClassificationLinks columns the container needs, so
		/// removing a name here can leave that column unread for the container.
		/// </summary>
		[XFoxyClassificationContainer(eClassificationTableName.Address, ""), XPropertyDependency("ClassificationLinks", new string[] { 
			"ClassificationThing", "Key", "ForeignID", "ForeignGrouping", "ForeignTable", "ClassificationID", "UserValueText", "UserValueNumber", "UserValueYesNo", "UserValueDateTime", "UserValueMemo_HTML", "UserValueMemo_PlainText" })]
		public TClassificationContainer ClassificationContainer { get; set; }

		/// <summary>
		/// ClassificationLinks is filled in BuildResultSpecific through ReadList under the name
		/// "ClassificationLinks", so renaming the property means changing that string too.
		/// </summary>
		[XForeignKey("ClassificationLink", "ForeignGrouping|ForeignTable", "Grouping|#LITERAL_STRING#Address")]
		public List<XClassificationLink> ClassificationLinks { get; set; }
		
		/// <summary>
		/// Notes is matched against the bracketed literal "[Address]", unlike ClassificationLinks,
		/// which uses the plain literal Address.
		/// </summary>
		[XForeignKey("Note", "ForeignGrouping|ForeignTable", "Grouping|#LITERAL_STRING#[Address]")]
		public List<XNote> Notes { get; private set; }
		/// <summary>
		/// Passed by ref to XBase.BuildNote, so the flag's value carries from one BuildNote call on
		/// this record to the next.
		/// </summary>
		bool Notes_Sorted;

		/// <summary>
		/// Backing value for Notes_PlainText. The separate flag, rather than a null check, means a
		/// null result also counts as computed and is not rebuilt.
		/// </summary>
		string _Notes_PlainText;
		bool Notes_PlainText_CACHED;
		[GarroraReportOptions(true, false, "Notes (Plain Text)"),
			XPropertyDependency("Notes", new string[] { "ForeignGrouping", "Notes_PlainText", "PropertyName", "NoteType" })]
		public string Notes_PlainText
		{
			get
			{
				if (!Notes_PlainText_CACHED)
				{
					// Builds the text from the Notes list loaded in BuildResultSpecific; if it is
					// read before that load, the result reflects whatever Notes held then and is
					// never rebuilt.
					_Notes_PlainText = XBase.BuildNote(Notes, false, "", ref Notes_Sorted);
					Notes_PlainText_CACHED = true;
				}
				return _Notes_PlainText;
			}
		}

		/// <summary>
		/// These three display slots are created and filled in BuildResultSpecific from
		/// ContactItemDisplaySerialization, then passed to every contact-item text getter below.
		/// </summary>
		public TContactItemDisplay ContactItemDisplayInfoItem1 { get; set; }
		public TContactItemDisplay ContactItemDisplayInfoItem2 { get; set; }
		public TContactItemDisplay ContactItemDisplayInfoItem3 { get; set; }

		[XForeignKey("ContactItem", "ForeignGrouping|ForeignTable", "Grouping|#LITERAL_STRING#[Address]")]
		public List<XContactItem> ContactItems { get; private set; }

		/// <summary>
		/// Raw serialized form of the display choices; BuildResultSpecific parses it with
		/// ContactItem.CalculateContactItemDisplayList.
		/// </summary>
		[XField("ContactItemDisplaySerialization")]
		public string ContactItemDisplaySerialization { get; set; }

		/// <summary>
		/// Cache pair for TelephoneNumber, following the same flag pattern as Notes_PlainText.
		/// </summary>
		string _TelephoneNumber;
		bool TelephoneNumber_CACHED;
		[XPropertyDependency("this", new string[] { "ContactItemDisplaySerialization" }),
		XContactItemPropertyDependency(eContactMethod.Telephone, "ContactItems", new string[] { "Value", "Value2", "ContactType", "Default", "PrivateStaffData" }),
		GarroraReportOptions(true, false, "Tel No")]
		public string TelephoneNumber
		{
			get
			{
				if (!TelephoneNumber_CACHED)
				{
					bool useAlternativeNumber;
					// The text is chosen by XContact.GetContactItemText from ContactItems,
					// filtered to Telephone, with the three display slots as input.
					var newValue = XContact.GetContactItemText(eContactMethod.Telephone, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out useAlternativeNumber);					
					_TelephoneNumber = newValue;
					TelephoneNumber_CACHED = true;
				}
				return _TelephoneNumber;
			}
		}

		/// <summary>
		/// Returns TelephoneNumber, so it shares that property's cache rather than computing its
		/// own value.
		/// </summary>
		[XPropertyDependency("this", new string[] { "TelephoneNumber" })]
		public string Telephone
		{
			get
			{
				return TelephoneNumber;
			}
		}

		/// <summary>
		/// Cache pair for FaxNumber; the getter passes eContactMethod.Fax and otherwise matches
		/// TelephoneNumber.
		/// </summary>
		string _FaxNumber;
		bool FaxNumber_CACHED;
		[XPropertyDependency("this", new string[] { "ContactItemDisplaySerialization" }),
		XContactItemPropertyDependency(eContactMethod.Fax, "ContactItems", new string[] { "Value", "Value2", "ContactType", "Default", "PrivateStaffData" }),
		GarroraReportOptions(true, false, "Fax No")]
		public string FaxNumber
		{
			get
			{
				if (!FaxNumber_CACHED)
				{
					bool useAlternativeNumber;
					var newValue = XContact.GetContactItemText(eContactMethod.Fax, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out useAlternativeNumber);					
					_FaxNumber = newValue;
					FaxNumber_CACHED = true;
				}
				return _FaxNumber;
			}
		}

		/// <summary>
		/// Cache pair for Email; the getter uses eContactMethod.Email with the same contact items
		/// and display slots.
		/// </summary>
		string _Email;
		bool Email_CACHED;
		[XPropertyDependency("this", new string[] { "ContactItemDisplaySerialization" }),
		XContactItemPropertyDependency(eContactMethod.Email, "ContactItems", new string[] { "Value", "Value2", "ContactType", "Default", "PrivateStaffData" }),
		GarroraReportOptions(true, false, "Email")]
		public string Email
		{
			get
			{
				if (!Email_CACHED)
				{
					bool useAlternativeNumber;
					var newValue = XContact.GetContactItemText(eContactMethod.Email, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out useAlternativeNumber);					
					_Email = newValue;
					Email_CACHED = true;
				}
				return _Email;
			}
		}

		/// <summary>
		/// Cache pair for Website, which uses eContactMethod.URL.
		/// </summary>
		string _Website;
		bool Website_CACHED;
		[XPropertyDependency("this", new string[] { "ContactItemDisplaySerialization" }),
		XContactItemPropertyDependency(eContactMethod.URL, "ContactItems", new string[] { "Value", "Value2", "ContactType", "Default", "PrivateStaffData" }),
		GarroraReportOptions(true, false, "Website")]
		public string Website
		{
			get
			{
				if (!Website_CACHED)
				{
					bool useAlternativeNumber;
					var newValue = XContact.GetContactItemText(eContactMethod.URL, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out useAlternativeNumber);					
					_Website = newValue;
					Website_CACHED = true;
				}
				return _Website;
			}
		}

		/// <summary>
		/// Cache pair for Facebook, which uses eContactMethod.Facebook.
		/// </summary>
		string _Facebook;
		bool Facebook_CACHED;
		[XPropertyDependency("this", new string[] { "ContactItemDisplaySerialization" }),
		XContactItemPropertyDependency(eContactMethod.Facebook, "ContactItems", new string[] { "Value", "Value2", "ContactType", "Default", "PrivateStaffData" }),
		GarroraReportOptions(true, false, "Facebook")]
		public string Facebook
		{
			get
			{
				if (!Facebook_CACHED)
				{
					bool useAlternativeNumber;
					var newValue = XContact.GetContactItemText(eContactMethod.Facebook, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out useAlternativeNumber);					
					_Facebook = newValue;
					Facebook_CACHED = true;
				}
				return _Facebook;
			}
		}

		/// <summary>
		/// Cache pair for LinkedIn, which uses eContactMethod.LinkedIn.
		/// </summary>
		string _LinkedIn;
		bool LinkedIn_CACHED;
		[XPropertyDependency("this", new string[] { "ContactItemDisplaySerialization" }),
		XContactItemPropertyDependency(eContactMethod.LinkedIn, "ContactItems", new string[] { "Value", "Value2", "ContactType", "Default", "PrivateStaffData" }),
		GarroraReportOptions(true, false, "LinkedIn")]
		public string LinkedIn
		{
			get
			{
				if (!LinkedIn_CACHED)
				{
					bool useAlternativeNumber;
					var newValue = XContact.GetContactItemText(eContactMethod.LinkedIn, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out useAlternativeNumber);					
					_LinkedIn = newValue;
					LinkedIn_CACHED = true;
				}
				return _LinkedIn;
			}
		}

		/// <summary>
		/// Cache pair for MobileNumber, which uses eContactMethod.Mobile.
		/// </summary>
		string _MobileNumber;
		bool MobileNumber_CACHED;
		[XPropertyDependency("this", new string[] { "ContactItemDisplaySerialization" }),
		XContactItemPropertyDependency(eContactMethod.Mobile, "ContactItems", new string[] { "Value", "Value2", "ContactType", "Default", "PrivateStaffData" }),
		GarroraReportOptions(true, false, "Mobile")]
		public string MobileNumber
		{
			get
			{
				if (!MobileNumber_CACHED)
				{
					bool useAlternativeNumber;
					var newValue = XContact.GetContactItemText(eContactMethod.Mobile, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out useAlternativeNumber);					
					_MobileNumber = newValue;
					MobileNumber_CACHED = true;
				}
				return _MobileNumber;
			}
		}

		/// <summary>
		/// Cache pair for Twitter, which uses eContactMethod.Twitter.
		/// </summary>
		string _Twitter;
		bool Twitter_CACHED;
		[XPropertyDependency("this", new string[] { "ContactItemDisplaySerialization" }),
		XContactItemPropertyDependency(eContactMethod.Twitter, "ContactItems", new string[] { "Value", "Value2", "ContactType", "Default", "PrivateStaffData" }),
		GarroraReportOptions(true, false, "Twitter")]
		public string Twitter
		{
			get
			{
				if (!Twitter_CACHED)
				{
					bool useAlternativeNumber;
					var newValue = XContact.GetContactItemText(eContactMethod.Twitter, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out useAlternativeNumber);					
					_Twitter = newValue;
					Twitter_CACHED = true;
				}
				return _Twitter;
			}
		}

		/// <summary>
		/// URL passes the same arguments as Website, including eContactMethod.URL and the "Website"
		/// report label, but keeps its own cache, so each is computed once on its own first read.
		/// </summary>
		string _URL;
		bool URL_CACHED;
		[XPropertyDependency("this", new string[] { "ContactItemDisplaySerialization" }),
		XContactItemPropertyDependency(eContactMethod.URL, "ContactItems", new string[] { "Value", "Value2", "ContactType", "Default", "PrivateStaffData" }),
		GarroraReportOptions(true, false, "Website")]
		public string URL
		{
			get
			{
				if (!URL_CACHED)
				{
					bool useAlternativeNumber;
					var newValue = XContact.GetContactItemText(eContactMethod.URL, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out useAlternativeNumber);					
					_URL = newValue;
					URL_CACHED = true;
				}
				return _URL;
			}
		}

		[XField("PrivateStaffAddress")]
		public bool PrivateStaffAddress { get; private set; }

		/// <summary>
		/// Matched against Company.ID by the Company and CompanyIncDeleted foreign keys below.
		/// </summary>
		[XField("ForeignID")]
		public int ForeignID { get; private set; }

		[XField("ForeignTable")]
		public int ForeignTable { get; private set; }

		[XField("MainAddress")]
		public bool MainAddress { get; private set; }

		[XField("InvoiceAddress")]
		public bool InvoiceAddress { get; private set; }

		[XField("InvoiceCompanyID")]
		public int InvoiceCompanyID { get; private set; }

		[GarroraReportOptions(true, false, "Description"), XField("Description")]
		public string Description { get; private set; }

		[GarroraReportOptions(true, true, "Line 1"), XField("Line1")]
		public string Line1 { get; private set; }

		[GarroraReportOptions(true, true, "Line 2"), XField("Line2")]
		public string Line2 { get; private set; }

		[GarroraReportOptions(true, true, "Line 3"), XField("Line3")]
		public string Line3 { get; private set; }

		[GarroraReportOptions(true, true, "Town"), XField("Town")]
		public string Town { get; private set; }

		[GarroraReportOptions(true, true, "County"), XField("County")]
		public string County { get; private set; }

		[GarroraReportOptions(true, true, "Postcode"), XField("Postcode")]
		public string Postcode { get; private set; }

		/// <summary>
		/// Only the code is stored here; the text that ToString appends comes from
		/// Country.Description.
		/// </summary>
		[GarroraReportOptions(true, false, "CountryCode"), XField("CountryCode")]
		public string CountryCode { get; private set; }

		/// <summary>
		/// Resolved from CountryCode as a precached object; ToString adds a country line only when
		/// this is not null.
		/// </summary>
		[XPrecachedObjectProperty("CountryCode", "")]
		public XCountry Country { get; private set; }

		/// <summary>
		/// Latitude and longitude are held as strings, exactly as the reader supplies them through
		/// XAssignValue.
		/// </summary>
		[XField("Lat")]
		public string Lat { get; private set; }

		[XField("Lng")]
		public string Lng { get; private set; }

		[XField("AddressText")]
		public string AddressText { get; private set; }

		[GarroraReportOptions(true, true, "Address Reference"), XField("Reference")]
		public string Reference { get; private set; }

		[XField("SiteNo")]
		public int SiteNo { get; private set; }

		/// <summary>
		/// Caches ToString(SingleLine, includeDescription: true) with the postcode kept.
		/// </summary>
		string _DescriptionAndAddressOneLine;
		bool DescriptionAndAddressOneLine_CACHED;
		[XPropertyDependency("this", new string[] { "Description", "Line1", "Line2", "Line3", "Town", "County", "Postcode", "CountryCode", "Country" })]
		public string DescriptionAndAddressOneLine
		{
			get
			{
				if (!DescriptionAndAddressOneLine_CACHED)
				{
					_DescriptionAndAddressOneLine = ToString(eAddressFormat.SingleLine, true);
					DescriptionAndAddressOneLine_CACHED = true;
				}
				return _DescriptionAndAddressOneLine;
			}
		}

		/// <summary>
		/// Caches ToString(HtmlMultiLine, true), where parts are separated with "&lt;br/&gt;".
		/// </summary>
		string _DescriptionAndAddressHtmlMultiLine;
		bool DescriptionAndAddressHtmlMultiLine_CACHED;
		[XPropertyDependency("this", new string[] { "Description", "Line1", "Line2", "Line3", "Town", "County", "Postcode", "CountryCode", "Country" })]
		public string DescriptionAndAddressHtmlMultiLine
		{
			get
			{
				if (!DescriptionAndAddressHtmlMultiLine_CACHED)
				{
					_DescriptionAndAddressHtmlMultiLine = ToString(eAddressFormat.HtmlMultiLine, true);
					DescriptionAndAddressHtmlMultiLine_CACHED = true;
				}
				return _DescriptionAndAddressHtmlMultiLine;
			}
		}

		/// <summary>
		/// Caches ToString(SingleLine, false), so Description is never part of this value.
		/// </summary>
		string _AddressOneLine;
		bool AddressOneLine_CACHED;
		[XPropertyDependency("this", new string[] { "Line1", "Line2", "Line3", "Town", "County", "Postcode", "CountryCode", "Country" })]
		public string AddressOneLine
		{
			get
			{
				if (!AddressOneLine_CACHED)
				{
					_AddressOneLine = ToString(eAddressFormat.SingleLine, false);
					AddressOneLine_CACHED = true;
				}
				return _AddressOneLine;
			}
		}

		/// <summary>
		/// Caches ToString(SingleLine, false, false), which omits both Description and Postcode
		/// even though Postcode stays in the dependency list.
		/// </summary>
		string _AddressOneLineExcludingPostcode;
		bool AddressOneLineExcludingPostcode_CACHED;
		[XPropertyDependency("this", new string[] { "Line1", "Line2", "Line3", "Town", "County", "Postcode", "CountryCode", "Country" }),
		GarroraReportOptions(false, false, "Address")]
		public string AddressOneLineExcludingPostcode
		{
			get
			{
				if (!AddressOneLineExcludingPostcode_CACHED)
				{
					_AddressOneLineExcludingPostcode = ToString(eAddressFormat.SingleLine, false, false);
					AddressOneLineExcludingPostcode_CACHED = true;
				}
				return _AddressOneLineExcludingPostcode;
			}
		}

		/// <summary>
		/// Caches ToString(SingleLine, true, false), which keeps Description but drops Postcode.
		/// </summary>
		string _AddressAndDescriptionOneLineExcludingPostcode;
		bool AddressAndDescriptionOneLineExcludingPostcode_CACHED;
		[XPropertyDependency("this", new string[] { "Description", "Line1", "Line2", "Line3", "Town", "County", "Postcode", "CountryCode", "Country" }),
		GarroraReportOptions(false, false, "Address")]
		public string AddressAndDescriptionOneLineExcludingPostcode
		{
			get
			{
				if (!AddressAndDescriptionOneLineExcludingPostcode_CACHED)
				{
					_AddressAndDescriptionOneLineExcludingPostcode = ToString(eAddressFormat.SingleLine, true, false);
					AddressAndDescriptionOneLineExcludingPostcode_CACHED = true;
				}
				return _AddressAndDescriptionOneLineExcludingPostcode;
			}
		}

		/// <summary>
		/// Builds address text from Line1 to Line3, Town, County, optional Postcode and
		/// Country.Description. It then puts Description in front when asked. Each cached display
		/// property above calls this once with a fixed set of arguments.
		/// </summary>
		public string ToString(eAddressFormat format, bool includeDescription, bool includePostcode = true)
		{
			StringBuilder addressBody = new StringBuilder();

			// HtmlMultiLine breaks with a tag and SingleLine uses MULTIPLE_SEPARATOR. Every other
			// format, MultiLine included, falls back to CRLF.
			string lineBreak;
			switch (format)
			{
				case eAddressFormat.HtmlMultiLine:
					lineBreak = "<br/>";
					break;

				case eAddressFormat.SingleLine:
					lineBreak = MULTIPLE_SEPARATOR;
					break;

				default:
					lineBreak = "\r\n";
					break;
			}

			switch (format)
			{
				// In MultiLine, Line1 is appended with no separator and later parts use CRLF.
				// Every other format passes lineBreak here too.
				case eAddressFormat.MultiLine:
					addressBody.AppendIfNotBlank(Line1);
					break;
				default:
					addressBody.AppendIfNotBlank(Line1, lineBreak);
					break;
			}



			// The remaining parts follow a fixed order, and blank parts are passed to
			// AppendIfNotBlank like any other.
			addressBody.AppendIfNotBlank(Line2, lineBreak);
			addressBody.AppendIfNotBlank(Line3, lineBreak);
			addressBody.AppendIfNotBlank(Town, lineBreak);
			addressBody.AppendIfNotBlank(County, lineBreak);

			if (includePostcode)
				addressBody.AppendIfNotBlank(Postcode, lineBreak);

			// CountryCode itself is never written out; an unresolved Country adds no country line
			// at all.
			if (Country != null)
				addressBody.AppendIfNotBlank(Country.Description, lineBreak);

			string result = "";

			// A description that is null, empty or only whitespace is dropped, even when
			// includeDescription is true.
			if (includeDescription && !string.IsNullOrWhiteSpace(Description))
			{
				// Example: Description "Office" with a non-empty body gives "Office : " followed
				// by the body; with an empty body the result is just "Office", with no trailing
				// separator.
				if (addressBody.Length > 0)
				{
					result = Description + " : ";
				}
				else
				{
					result = Description;
				}
			}

			// With no usable description, result stays "" and the method returns only the body,
			// which may itself be empty.
			result += addressBody.ToString();

			return result;
		}
		
		/// <summary>
		/// Links this address's ForeignID to a Company by ID; loaded as a singleton in
		/// BuildResultSpecific.
		/// </summary>
		[XForeignKey("Company", "ID", "ForeignID")]
		public XCompany Company { get; private set; }

		[XPropertyDependency("Company", new string[] { "ID" })]
		public int? CompanyID
		{
			get
			{
				// Yields null, not zero, when no company is linked.
				return Company?.ID;
			}
		}		

		/// <summary>
		/// Uses the same key as Company and differs only in its read option,
		/// eXReadOption.NONE_UseWithCare.
		/// </summary>
		[XForeignKey("Company", "ID", "ForeignID", eXReadOption.NONE_UseWithCare)]
		public XCompany CompanyIncDeleted { get; private set; }

		[XPropertyDependency("Company", new string[] { "DisplayName" })]
		public string CompanyName
		{
			get
			{
				// Returns an empty string rather than null when no company is linked, so report
				// columns never receive null here.
				if (Company != null)
					return Company.DisplayName;

				return "";
			}
		}
		[XPropertyDependency("CompanyIncDeleted", new string[] { "DisplayName" })]
		public string CompanyNameIncDeleted
		{
			get
			{
				if (CompanyIncDeleted != null)
					return CompanyIncDeleted.DisplayName;

				return "";
			}
		}		

		/// <summary>
		/// ContactLink rows whose AddressGrouping equals this record's Grouping and whose
		/// MainContact is the literal true.
		/// </summary>
		[XForeignKey("ContactLink", "AddressGrouping|MainContact", "Grouping|#LITERAL_BOOL#{true}")]
		public List<XContactLink> MainContactLinks { get; private set; }

		/// <summary>
		/// Same match as MainContactLinks, but filtered on InvoiceContact being true.
		/// </summary>
		[XForeignKey("ContactLink", "AddressGrouping|InvoiceContact", "Grouping|#LITERAL_BOOL#{true}")]
		public List<XContactLink> InvoiceContactLinks { get; private set; }

		/// <summary>
		/// Cached first entry of MainContactLinks; a null result is cached too, because the flag
		/// alone decides whether to recompute.
		/// </summary>
		XContactLink _MainContactLink;
		bool MainContactLink_CACHED;
		public XContactLink MainContactLink
		{
			get
			{
				if (!MainContactLink_CACHED)
				{
					_MainContactLink = null;
					if (MainContactLinks != null && MainContactLinks.Count > 0)
						_MainContactLink = MainContactLinks[0];
					MainContactLink_CACHED = true;
				}
				return _MainContactLink;
			}
		}
		XContactLink _InvoiceContactLink;
		bool InvoiceContactLink_CACHED;
		public XContactLink InvoiceContactLink
		{
			get
			{
				if (!InvoiceContactLink_CACHED)
				{
					// Reset before the check so that an empty or null list caches null rather than
					// an earlier value.
					_InvoiceContactLink = null;
					if (InvoiceContactLinks != null && InvoiceContactLinks.Count > 0)
						_InvoiceContactLink = InvoiceContactLinks[0];
					InvoiceContactLink_CACHED = true;
				}
				return _InvoiceContactLink;
			}
		}

		/// <summary>
		/// Each MainContact* getter reads through MainContactLink, so all of them describe the same
		/// first link and return "" when there is none.
		/// </summary>
		[XPropertyDependency("MainContactLinks", new string[] { "ContactName" })]
		public string MainContactName
		{
			get
			{
				if (MainContactLink != null)
					return MainContactLink.ContactName;

				return "";
			}
		}
		[XPropertyDependency("MainContactLinks", new string[] { "ContactSalutation" })]
		public string MainContactSalutation
		{
			get
			{
				if (MainContactLink != null)
					return MainContactLink.ContactSalutation;

				return "";
			}
		}
		[XPropertyDependency("MainContactLinks", new string[] { "ContactFirstName" })]
		public string MainContactFirstName
		{
			get
			{
				if (MainContactLink != null)
					return MainContactLink.ContactFirstName;

				return "";
			}
		}
		[XPropertyDependency("MainContactLinks", new string[] { "ContactSurname" })]
		public string MainContactSurname
		{
			get
			{
				if (MainContactLink != null)
					return MainContactLink.ContactSurname;

				return "";
			}
		}
		[XPropertyDependency("MainContactLinks", new string[] { "TelephoneNumber" })]
		public string MainContactTelNo
		{
			get
			{
				if (MainContactLink != null)
					return MainContactLink.TelephoneNumber;

				return "";
			}
		}
		[XPropertyDependency("MainContactLinks", new string[] { "MobileNumber" })]
		public string MainContactMobileNumber
		{
			get
			{
				if (MainContactLink != null)
					return MainContactLink.MobileNumber;

				return "";
			}
		}
		[XPropertyDependency("MainContactLinks", new string[] { "Email" })]
		public string MainContactEmail
		{
			get
			{
				if (MainContactLink != null)
					return MainContactLink.Email;

				return "";
			}
		}
		[XPropertyDependency("MainContactLinks", new string[] { "FaxNumber" })]
		public string MainContactFaxNumber
		{
			get
			{
				if (MainContactLink != null)
					return MainContactLink.FaxNumber;

				return "";
			}
		}

		/// <summary>
		/// Each InvoiceContact* getter falls back to the main contact when there is no invoice link
		/// or that link has a null Contact. That is why both link lists are declared as
		/// dependencies.
		/// </summary>
		[XPropertyDependency("MainContactLinks", new string[] { "ContactName" })]
		[XPropertyDependency("InvoiceContactLinks", new string[] { "ContactName" })]
		public string InvoiceContactName
		{
			get
			{
				// Example: an invoice link exists but its Contact is null; the main link's
				// ContactName is returned, or "" if there is no main link either.
				if (InvoiceContactLink == null || InvoiceContactLink.Contact == null)
				{
					if (MainContactLink != null)
						return MainContactLink.ContactName;

					return "";
				}

				if (InvoiceContactLink != null)
					return InvoiceContactLink.ContactName;

				return "";
			}
		}

		/// <summary>
		/// Same fallback as InvoiceContactName, applied to ContactSalutation.
		/// </summary>
		[XPropertyDependency("MainContactLinks", new string[] { "ContactSalutation" })]
		[XPropertyDependency("InvoiceContactLinks", new string[] { "ContactSalutation" })]
		public string InvoiceContactSalutation
		{
			get
			{
				if (InvoiceContactLink == null || InvoiceContactLink.Contact == null)
				{
					if (MainContactLink != null)
						return MainContactLink.ContactSalutation;

					return "";
				}

				if (InvoiceContactLink != null)
					return InvoiceContactLink.ContactSalutation;

				return "";
			}
		}

		/// <summary>
		/// Same fallback rule, applied to ContactFirstName.
		/// </summary>
		[XPropertyDependency("MainContactLinks", new string[] { "ContactFirstName" })]
		[XPropertyDependency("InvoiceContactLinks", new string[] { "ContactFirstName" })]
		public string InvoiceContactFirstName
		{
			get
			{
				if (InvoiceContactLink == null || InvoiceContactLink.Contact == null)
				{
					if (MainContactLink != null)
						return MainContactLink.ContactFirstName;

					return "";
				}

				if (InvoiceContactLink != null)
					return InvoiceContactLink.ContactFirstName;

				return "";
			}
		}

		/// <summary>
		/// Same fallback rule, applied to ContactSurname.
		/// </summary>
		[XPropertyDependency("MainContactLinks", new string[] { "ContactSurname" })]
		[XPropertyDependency("InvoiceContactLinks", new string[] { "ContactSurname" })]
		public string InvoiceContactSurname
		{
			get
			{
				if (InvoiceContactLink == null || InvoiceContactLink.Contact == null)
				{
					if (MainContactLink != null)
						return MainContactLink.ContactSurname;

					return "";
				}

				if (InvoiceContactLink != null)
					return InvoiceContactLink.ContactSurname;

				return "";
			}
		}

		/// <summary>
		/// Same fallback rule, applied to TelephoneNumber from the contact link.
		/// </summary>
		[XPropertyDependency("MainContactLinks", new string[] { "TelephoneNumber" })]
		[XPropertyDependency("InvoiceContactLinks", new string[] { "TelephoneNumber" })]
		public string InvoiceContactTelNo
		{
			get
			{
				if (InvoiceContactLink == null || InvoiceContactLink.Contact == null)
				{
					if (MainContactLink != null)
						return MainContactLink.TelephoneNumber;

					return "";
				}

				if (InvoiceContactLink != null)
					return InvoiceContactLink.TelephoneNumber;

				return "";
			}
		}

		/// <summary>
		/// Same fallback rule, applied to MobileNumber.
		/// </summary>
		[XPropertyDependency("MainContactLinks", new string[] { "MobileNumber" })]
		[XPropertyDependency("InvoiceContactLinks", new string[] { "MobileNumber" })]
		public string InvoiceContactMobileNumber
		{
			get
			{
				if (InvoiceContactLink == null || InvoiceContactLink.Contact == null)
				{
					if (MainContactLink != null)
						return MainContactLink.MobileNumber;

					return "";
				}

				if (InvoiceContactLink != null)
					return InvoiceContactLink.MobileNumber;

				return "";
			}
		}

		/// <summary>
		/// Same fallback rule, applied to FaxNumber.
		/// </summary>
		[XPropertyDependency("MainContactLinks", new string[] { "FaxNumber" })]
		[XPropertyDependency("InvoiceContactLinks", new string[] { "FaxNumber" })]
		public string InvoiceContactFaxNo
		{
			get
			{
				if (InvoiceContactLink == null || InvoiceContactLink.Contact == null)
				{
					if (MainContactLink != null)
						return MainContactLink.FaxNumber;

					return "";
				}

				if (InvoiceContactLink != null)
					return InvoiceContactLink.FaxNumber;

				return "";
			}
		}

		/// <summary>
		/// Same fallback rule, applied to Email.
		/// </summary>
		[XPropertyDependency("MainContactLinks", new string[] { "Email" })]
		[XPropertyDependency("InvoiceContactLinks", new string[] { "Email" })]
		public string InvoiceContactEmail
		{
			get
			{
				if (InvoiceContactLink == null || InvoiceContactLink.Contact == null)
				{
					if (MainContactLink != null)
						return MainContactLink.Email;

					return "";
				}

				if (InvoiceContactLink != null)
					return InvoiceContactLink.Email;

				return "";
			}
		}

		/// <summary>
		/// The Address row that shares this Grouping and has CurrentVersion true, read with
		/// ActiveAndArchived.
		/// </summary>
		[XForeignKey("Address", "Grouping|CurrentVersion", "Grouping|#LITERAL_BOOL#{true}", eXReadOption.ActiveAndArchived)]
		public XAddress CurrentVersionOfAddress { get; private set; }

		[XPropertyDependency("CurrentVersionOfAddress", new string[] { "AddressOneLine" })]
		public string CurrentVersionOfAddress_OneLine
		{
			get
			{
				// Delegates to the other record's cached AddressOneLine, so it has no description
				// and uses the SingleLine separator.
				if (CurrentVersionOfAddress != null)
					return CurrentVersionOfAddress.AddressOneLine;
				else
					return string.Empty;

			}
		}

		/// <summary>
		/// Attaches related records by passing property names as strings; each name must match a
		/// property on this class exactly. It then fills the three contact display slots that the
		/// cached contact-text getters read.
		/// </summary>
		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			ReadSingleton<XAddress, XCompany>(path, stuff, "Company");
			ReadSingleton<XAddress, XCompany>(path, stuff, "CompanyIncDeleted");
			ReadSingleton<XAddress, XAddress>(path, stuff, "CurrentVersionOfAddress");

			ReadList<XAddress, XContactLink>(path, stuff, "MainContactLinks");
			ReadList<XAddress, XContactLink>(path, stuff, "InvoiceContactLinks");

			ReadList<XAddress, XContactItem>(path, stuff, "ContactItems");

			ReadList<XAddress, XClassificationLink>(path, stuff, "ClassificationLinks");

			ReadList<XAddress, XNote>(path, stuff, "Notes");

			// When the serialization is null or empty, the slots are left untouched, so any that
			// were never set stay null.
			if (!string.IsNullOrEmpty(ContactItemDisplaySerialization))
			{
				// The parsed list is read by position: entry 0 feeds slot 1, entry 1 feeds slot 2,
				// and entry 2 feeds slot 3.
				var calculatedList = ContactItem.CalculateContactItemDisplayList(ContactItemDisplaySerialization);
				// Missing slots are created as (0, 0) first, so the assignments below can always
				// write into existing objects.
				if (ContactItemDisplayInfoItem1 == null)
					ContactItemDisplayInfoItem1 = new TContactItemDisplay(0, 0);
				if (ContactItemDisplayInfoItem2 == null)
					ContactItemDisplayInfoItem2 = new TContactItemDisplay(0, 0);
				if (ContactItemDisplayInfoItem3 == null)
					ContactItemDisplayInfoItem3 = new TContactItemDisplay(0, 0);

				//item1
				if (calculatedList.Count > 0)
				{
					ContactItemDisplayInfoItem1.ContactItemID = calculatedList[0].ContactItemID;
					ContactItemDisplayInfoItem1.GlobalSettingID = calculatedList[0].GlobalSettingID;
				}
				else
				{
					ContactItemDisplayInfoItem1.ContactItemID = 0;
					ContactItemDisplayInfoItem1.GlobalSettingID = 0;
				}

				//item2
				if (calculatedList.Count > 1)
				{
					ContactItemDisplayInfoItem2.ContactItemID = calculatedList[1].ContactItemID;
					ContactItemDisplayInfoItem2.GlobalSettingID = calculatedList[1].GlobalSettingID;
				}
				else
				{
					ContactItemDisplayInfoItem2.ContactItemID = 0;
					ContactItemDisplayInfoItem2.GlobalSettingID = 0;
				}

				//item3
				if (calculatedList.Count > 2)
				{
					ContactItemDisplayInfoItem3.ContactItemID = calculatedList[2].ContactItemID;
					ContactItemDisplayInfoItem3.GlobalSettingID = calculatedList[2].GlobalSettingID;
				}
				else
				{
					ContactItemDisplayInfoItem3.ContactItemID = 0;
					ContactItemDisplayInfoItem3.GlobalSettingID = 0;
				}
			}
		}

		/// <summary>
		/// Copies the columns that XBase does not handle, matching each field item by its FieldName
		/// string and reading the reader value by ordinal. A name with no case here is ignored, so
		/// a new XField column needs a case or its property keeps its default.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr, List<XBase.FieldItem> nonXBaseFieldItems)
		{
			foreach (var workingField in nonXBaseFieldItems)
			{
				switch (workingField.FieldName)
				{
					case "ForeignID":
						// XAssignValue receives the property's current value alongside the raw
						// reader value, and its return value is stored back into the property.
						ForeignID = XBase.XAssignValue(ForeignID, dr[workingField.Ordinal]);
						break;
					case "ForeignTable":
						ForeignTable = XBase.XAssignValue(ForeignTable, dr[workingField.Ordinal]);
						break;
					case "MainAddress":
						MainAddress = XBase.XAssignValue(MainAddress, dr[workingField.Ordinal]);
						break;
					case "InvoiceAddress":
						InvoiceAddress = XBase.XAssignValue(InvoiceAddress, dr[workingField.Ordinal]);
						break;
					case "InvoiceCompanyID":
						InvoiceCompanyID = XBase.XAssignValue(InvoiceCompanyID, dr[workingField.Ordinal]);
						break;
					case "Description":
						Description = XBase.XAssignValue(Description, dr[workingField.Ordinal]);
						break;
					case "Line1":
						Line1 = XBase.XAssignValue(Line1, dr[workingField.Ordinal]);
						break;
					case "Line2":
						Line2 = XBase.XAssignValue(Line2, dr[workingField.Ordinal]);
						break;
					case "Line3":
						Line3 = XBase.XAssignValue(Line3, dr[workingField.Ordinal]);
						break;
					case "Town":
						Town = XBase.XAssignValue(Town, dr[workingField.Ordinal]);
						break;
					case "County":
						County = XBase.XAssignValue(County, dr[workingField.Ordinal]);
						break;
					case "Postcode":
						Postcode = XBase.XAssignValue(Postcode, dr[workingField.Ordinal]);
						break;
					case "CountryCode":
						CountryCode = XBase.XAssignValue(CountryCode, dr[workingField.Ordinal]);
						break;
					case "Lat":
						Lat = XBase.XAssignValue(Lat, dr[workingField.Ordinal]);
						break;
					case "Lng":
						Lng = XBase.XAssignValue(Lng, dr[workingField.Ordinal]);
						break;
					case "AddressText":
						AddressText = XBase.XAssignValue(AddressText, dr[workingField.Ordinal]);
						break;
					case "Reference":
						Reference = XBase.XAssignValue(Reference, dr[workingField.Ordinal]);
						break;
					case "SiteNo":
						SiteNo = XBase.XAssignValue(SiteNo, dr[workingField.Ordinal]);
						break;
					case "PrivateStaffAddress":
						PrivateStaffAddress = XBase.XAssignValue(PrivateStaffAddress, dr[workingField.Ordinal]);
						break;
					case "ContactItemDisplaySerialization":
						ContactItemDisplaySerialization = XBase.XAssignValue(ContactItemDisplaySerialization, dr[workingField.Ordinal]);
						break;
				}
			}
		}
	}
}
