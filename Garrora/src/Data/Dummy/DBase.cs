/*
 * Declares plain data holders that share DBase's server identifier and its Queued, Deleted and
 * Archived flags. None of these types does anything beyond DBase.ID reading back ServerID. Many of
 * them pair a ForeignID with a ForeignTable string so that a record names a row in another table
 * by table name and id. DClassificationLink uses eClassificationTableName for that slot instead,
 * and DLinker carries two such table-and-id pairs. Every field is public and is filled and read by
 * code outside these types.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Core;
using static Core.Db;

namespace Garrora.Data.Dummy
{
	public class DBase
	{
		public List<int> lSpare1;

		/// <summary>
		/// Starts at 0 for every new instance, so ID reads 0 until a value is assigned here.
		/// </summary>
		public int ServerID = 0;
		public bool Queued;
		public bool Deleted;
		public bool Archived;

		/// <summary>
		/// Read-only alias for ServerID, so a record's identifier can only be changed through
		/// ServerID.
		/// </summary>
		public int ID
		{
			get { return ServerID; }
		}
	};

	public class DUser : DBase
	{
		public int GroupID;

		public int ForeignID;
		public string ForeignTable;
	};



	public class DEngineerPlanning : DBase
	{
		public int ContactID;
		public int ForeignID;
		public string ForeignTable;
		public int SyncNotify;
	}


	public class DEquipmentLink : DBase
	{
		public int EquipmentID;
		public int ForeignID;
		public string ForeignTable;
	}

	public class DEquipment : DBase
	{
		public int AddressID;
		public int AddressGrouping;
		public int RefrigerentSystemID;
	}




	public class DContactItem : DBase
	{
		public int ForeignID;
		public int ForeignGrouping;
		public string ForeignTable;
	}

	/// <summary>
	/// Members are numbered explicitly from 1 to 24. The default value 0, which a new
	/// DClassificationLink holds in ForeignTable until it is assigned, therefore matches no named
	/// member.
	/// </summary>
	public enum eClassificationTableName
	{
		ClassificationLibrary = 1,
		ClassificationProducts = 2,
		ClassificationActions = 3,
		ClassificationCalls = 4,
		ClassificationActivity = 5,
		ClassificationStock = 6,
		ClassificationQuotes = 7,
		ClassificationOrders = 8,
		ClassificationInvoices = 9,
		ClassificationDeliveries = 10,
		ClassificationCredits = 11,
		ClassificationExpenses = 12,
		ClassificationCashbook = 13,
		ClassificationEnquiries = 14,
		ClassificationReceipts = 15,
		ClassificationBOMs = 16,
		ClassificationServiceORs = 17,
		ClassificationProposals = 18,
		ClassificationPQuotes = 19,
		ClassificationPOrders = 20,
		ClassificationPInvoices = 21,
		ClassificationPDeliverys = 22,
		ClassificationPPayments = 23,
		ClassificationPCredits = 24,
	};

	/// <summary>
	/// Unlike the other link classes, ForeignTable here is an enum, so only the 24 listed table
	/// kinds can be named without a cast.
	/// </summary>
	public class DClassificationLink : DBase
	{
		public int ClassificationID;
		public int ForeignID;
		public eClassificationTableName ForeignTable;
	}

	public class DContactLink : DBase
	{
		public int ContactID;
		public int AddressGrouping;
	}

	public class DNote : DBase
	{
		public int ForeignID;
		public string ForeignTable;
		public string PropertyName;
	}

	public class DSignature : DBase
	{
		public int ForeignID;
		public string ForeignTable;
		public string SignatureName;
		public DateTime SignatureDate;
	}

	public class DSignatureInstance : DBase
	{
		public int ForeignID;
		public string ForeignTable;
		public int SignatureID;
	}

	public class DJob : DBase
	{
		public string Title;		// JOB SHORT DESCRIPTION

		public int JobNumber;		// Standard Override for Job Numbering
		public bool Complete;
		public int LocationCompanyID;
		public int LocationAddressID;
		public int StatusClassificationID;
	}

	public class DJobItem : DBase
	{
		public int JobID;
	}


	public class DActionList : DBase
	{
		public int ForeignID;
		public string ForeignTable;
		public bool IsTemplate;
		public int TemplateID;
	}

	public class DActionListItemLink : DBase
	{
		public int ActionListID;
		public int ActionListItemID;
	}

	public class DActionListItem : DBase
	{
	};

	public class DGroup : DBase
	{
	}

	public class DUserPriv : DBase
	{
		public int UserID;		// USER IDENTIFIER
		public string PrivName;
		public bool IsRevoke;	// IF TRUE, CANCEL GROUP IS-ALLOWED *FOR THIS USER ONLY*
	}

	public class DGroupPriv : DBase
	{
		public int GroupID;
		public string PrivName;
	}

	// Privileges - Master List, addedd to but never removed from
	public class DPrivilege : DBase
	{
		public string Name;		// PRIVILEGE IDENITFIER, MAX 79 CHARS
		public string Class;		// DIVISION FOR DISPLAY PURPOSES, MAX 15 CHARS
	}

	public class DUserSetting : DBase
	{
		public int UserID;
	}

	public class DGlobalSetting : DBase
	{
		public string Key;
		public string Value;
	}

	public class DLinker : DBase
	{
		/// <summary>
		/// Table1/ID1 and Table2/ID2 form two table-name and id pairs that one record joins, with
		/// ReasonString stored as free text beside them.
		/// </summary>
		public string Table1;
		public int ID1;
		public string Table2;
		public int ID2;
		public string ReasonString;
	}

	public class DDocument : DBase
	{
		public int ForeignID;		// ACTIVITY LOCAL ID (NOT SERVER UID!)
		public int ForeignGrouping;		// COMPANY GROUPING (ID OF FIRST CONTACT)
		public string ForeignTable;
	}

	public class DCertificateData : DBase
	{
		public int CertificateNumber;
		public int CertificateReference;
		public string CertNo;
		public string Description;
		public string ShortCode;
	}

	public class DCertificateLookup : DBase
	{
		public int Type;
	}

	/// <summary>
	/// Refers to its parent by a ParentObject name plus a ParentID, the same name-and-id pairing
	/// that the ForeignTable/ForeignID classes use.
	/// </summary>
	public class DObjectPackage : DBase
	{
		public string ParentObject;
		public int ParentID;
	};
}
