/*
 * Keeps the fields of a Sage purchase record and writes them through the dynamic WorkSpace, which
 * must be set before Update or SaveAsNew is called. Both methods create a "PurchaseRecord" object
 * from the WorkSpace. Update looks up an existing record by ACCOUNT_REF and switches it to edit
 * mode, while SaveAsNew calls AddNew and then writes the reference. Both then pass the object to
 * WriteFields, which truncates text fields and parses the numeric codes, and commit with the
 * object's Update, returning its outcome as a bool.
 */
using System;
using Garrora.Accounting.Interfaces;

namespace Garrora.Accounting.Providers.Sage50
{
	public class SagePurchaseRecord: IPurchaseRecord
	{
		/// <summary>
		/// Backing field for Name; the setter keeps it at no more than 60 characters.
		/// </summary>
		private string _Name;
		public  dynamic WorkSpace { get; set; }
		public string AccountReference { get; set;}
		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				_Name = value;
				// A null name is stored as null; a 75-character name is stored as its first 60
				// characters.
				if (_Name != null && _Name.Length > 60)
				{
					_Name = _Name.Substring(0, 60);
				}
			}
		}
		public Address Address { get; set;}
		public string Telephone { get; set;}
		public string Fax { get; set;}
		public string Email { get; set;}
		public string ContactName { get; set;}
		public string DefaultTaxCode { get; set;}
		public string Analysis1 { get; set;}
		public string Analysis2 { get; set;}
		public string Analysis3 { get; set;}
		public string Terms { get; set;}
		public string DefaultNominalCode { get; set;}
		public string VatRegistrationNumber { get; set;}
		public string CountryCode { get; set;}
		public string Department { get; set;}
		public string Currency { get; set;}

		public SagePurchaseRecord()
		{
			// WriteFields reads Address.Line1 to Line5, so an Address is created up front rather
			// than left null.
			Address = new Address();
		}

		//======================================================================
		/// <summary>
		/// Updates an existing Purchase Record.
		/// </summary>
		public bool Update()
		{
			// Stays false when Find, Edit or Update returns false; only a missing WorkSpace or a
			// bad code in WriteFields throws.
			bool success = false;
			if ((WorkSpace == null))
			{
				throw new SageException("WorkSpace must be initialised before calling this method.");
			}
			dynamic oPurchaseRecord = WorkSpace.CreateObject("PurchaseRecord");
			SDOHelper.Write(oPurchaseRecord, "ACCOUNT_REF", AccountReference);
			// Only a record already holding this reference is changed; if none exists the method
			// returns false and creates nothing.
			if (oPurchaseRecord.Find(false))
			{
				if (oPurchaseRecord.Edit())
				{
					WriteFields(oPurchaseRecord);
					if (oPurchaseRecord.Update())
					{
						success = true;
					}
				}
			}

			return success;
		}

		//======================================================================
		/// <summary>
		/// Writes the fields to the passed Sage Purchase Record object.
		/// </summary>
		/// <param name="oPurchaseRecord"></param>
		private void WriteFields(dynamic oPurchaseRecord)
		{
			// Each number passed to LimitChars is that field's length cap, for example 8 for
			// DEF_NOM_CODE and 2 for COUNTRY_CODE.
			SDOHelper.Write(oPurchaseRecord, "NAME", Utils.LimitChars(Name, 60));
			SDOHelper.Write(oPurchaseRecord, "ADDRESS_1", Utils.LimitChars(Address.Line1, 60));
			SDOHelper.Write(oPurchaseRecord, "ADDRESS_2", Utils.LimitChars(Address.Line2, 60));
			SDOHelper.Write(oPurchaseRecord, "ADDRESS_3", Utils.LimitChars(Address.Line3, 60));
			SDOHelper.Write(oPurchaseRecord, "ADDRESS_4", Utils.LimitChars(Address.Line4, 60));
			SDOHelper.Write(oPurchaseRecord, "ADDRESS_5", Utils.LimitChars(Address.Line5, 60));
			SDOHelper.Write(oPurchaseRecord, "CONTACT_NAME", Utils.LimitChars(ContactName, 30));
			SDOHelper.Write(oPurchaseRecord, "TELEPHONE", Utils.LimitChars(Telephone, 30));
			SDOHelper.Write(oPurchaseRecord, "FAX", Utils.LimitChars(Fax, 30));
			SDOHelper.Write(oPurchaseRecord, "E_MAIL", Utils.LimitChars(Email, 255));
			SDOHelper.Write(oPurchaseRecord, "ANALYSIS_1", Utils.LimitChars(Analysis1, 30));
			SDOHelper.Write(oPurchaseRecord, "ANALYSIS_2", Utils.LimitChars(Analysis2, 30));
			SDOHelper.Write(oPurchaseRecord, "ANALYSIS_3", Utils.LimitChars(Analysis3, 30));
			SDOHelper.Write(oPurchaseRecord, "TERMS", Utils.LimitChars(Terms, 30));
			SDOHelper.Write(oPurchaseRecord, "DEF_NOM_CODE", Utils.LimitChars(DefaultNominalCode, 8));
			SDOHelper.Write(oPurchaseRecord, "VAT_REG_NUMBER", Utils.LimitChars(VatRegistrationNumber, 30));
			SDOHelper.Write(oPurchaseRecord, "COUNTRY_CODE", Utils.LimitChars(CountryCode, 2));
			short dept;
			// Department must parse as an Int16 (-32768 to 32767); null, "" or "12a" throws after
			// the text fields are written but before Update runs.
			if (Int16.TryParse(Department, out dept))
			{
				SDOHelper.Write(oPurchaseRecord, "DEPT_NUMBER", dept);
			}
			else
			{
				throw new SageException("The Dept Number \"" + Department + "\" was not recognised.");
			}
			short defTaxCode;
			// DefaultTaxCode follows the same Int16 rule, so a code such as "T1" throws here.
			if (Int16.TryParse(DefaultTaxCode, out defTaxCode))
			{
				SDOHelper.Write(oPurchaseRecord, "DEF_TAX_CODE", defTaxCode);
			}
			else
			{
				throw new SageException("The Tax Code \"" + DefaultTaxCode + "\" was not recognised.");
			}
			byte currCode;
			// Currency must parse as a Byte (0 to 255), so "GBP" or "300" throws.
			if (Byte.TryParse(Currency, out currCode))
			{
				SDOHelper.Write(oPurchaseRecord, "CURRENCY", currCode);
			}
			else
			{
				throw new SageException("The currency \"" + Currency + "\" was not recognised.");
			}
		}

		//======================================================================
		/// <summary>
		/// Saves the Purchase Record as a new record in Sage,
		/// (requires Name and AcccountNo fields to be set) and
		/// returns True if successful, False otherwise.
		/// </summary>
		public bool SaveAsNew()
		{
			bool success = false;
			if (WorkSpace == null)
			{
				throw new SageException("WorkSpace must be initialised before calling this method.");
			}
			dynamic oPurchaseRecord = WorkSpace.CreateObject("PurchaseRecord");
			if (oPurchaseRecord.AddNew())
			{
				// Unlike Update, the reference is written after AddNew, because here it sets the
				// key of the new record rather than one to search for.
				SDOHelper.Write(oPurchaseRecord, "ACCOUNT_REF", AccountReference);
				WriteFields(oPurchaseRecord);
				if (oPurchaseRecord.Update())
				{
					success = true;
				}
			}

			return success;
		}
	}
}
