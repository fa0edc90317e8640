/*
 * Maps one row of the recipients table to an object that says who receives an action, through
 * ContactID, ContactItemID, UserID, GroupID, ContactTypeID, MSTeamsWebHookID,
 * InternalLookUpRecipient or free-text custom fields. Each setter sends the old and new value
 * through propertyChangeChecks, and only when that approves does it store the value and report the
 * change. LoadDataSpecific fills the backing fields straight from a reader row, and UpdateSpecific
 * writes every column back through DoUpdate. The contact item and the group are read on first
 * access and kept behind public _CACHED flags.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;
using System.Data.Common;
using System.Data.SqlClient;
using System.Xml.XPath;
using Garrora.Data;
using Core;
using Core.Exceptions;
using System.Linq;
namespace Garrora.Data
{
public class TActionRecipient : TBase

{

	/// <summary>
	/// Both values are read once, when the type initialises, from this type's metadata entry. The
	/// overriding properties below return them, which lets the base class name the table and the
	/// object.
	/// </summary>
	public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TActionRecipient)].DatabaseTable;
	public static string FriendlyName = TConst.ObjectMetadata[typeof(TActionRecipient)].FriendlyName;

	protected override string  GetObjectFriendlyName
	{
		get
		{
			return TActionRecipient.FriendlyName;
		}
	}

	
	protected override string  GetDatabaseTableName
	{
		get
		{
			return TActionRecipient.DatabaseTableName;
		}
	}
	
	
//#Columns


	private int _actionID;
		

public int ActionID
	{
        get
        {
			return _actionID;
        }
        set
        {
			// The change is kept only when propertyChangeChecks approves it. afterPropertyChanged
			// then receives the reflected accessor name, which for a property setter is
			// "set_ActionID" rather than the bare property name. Every setter in this class
			// follows the same pattern.
			if (propertyChangeChecks(this, _actionID, value,"ActionID"))
			{
				_actionID = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private string _recipientSiteOrCompany;
		

public string RecipientSiteOrCompany
	{
        get
        {
			return _recipientSiteOrCompany;
        }
        set
        {
			if (propertyChangeChecks(this, _recipientSiteOrCompany, value,"RecipientSiteOrCompany"))
			{
				_recipientSiteOrCompany = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	/// <summary>
	/// The field spelling differs from the property's. UpdateSpecific and LoadDataSpecific both use
	/// the column name RecipientDisplayName.
	/// </summary>
	private string _recepientDisplayName;
		

public string RecipientDisplayName
	{
        get
        {
			return _recepientDisplayName;
        }
        set
        {
			if (propertyChangeChecks(this, _recepientDisplayName, value,"RecipientDisplayName"))
			{
				_recepientDisplayName = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private string _recipientCustomContactInfo;
		

public string RecipientCustomContactInfo
	{
        get
        {
			return _recipientCustomContactInfo;
        }
        set
        {
			if (propertyChangeChecks(this, _recipientCustomContactInfo, value,"RecipientCustomContactInfo"))
			{
				_recipientCustomContactInfo = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private string _InternalLookUpRecipient;
		

public string InternalLookUpRecipient
	{
        get
        {
			return _InternalLookUpRecipient;
        }
        set
        {
			if (propertyChangeChecks(this, _InternalLookUpRecipient, value,"InternalLookUpRecipient"))
			{
				_InternalLookUpRecipient = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private bool _useCustomRecipent;
		

///<Summary>This states whether this row is stored in a custom format. That is, if it can't be looked up via id or emailaddress field for example</Summary>
public bool UseCustomRecipent
	{
        get
        {
			return _useCustomRecipent;
        }
        set
        {
			if (propertyChangeChecks(this, _useCustomRecipent, value,"UseCustomRecipent"))
			{
				_useCustomRecipent = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private int _contactID;
		

///<Summary>This is a pointer to the TContact object that contains the account credentials and such - contains billing information and so on
///It does not necesarrily have a contactitem associated with it - the contactitem will need to be selected by the user.</Summary>
public int ContactID
	{
        get
        {
			return _contactID;
        }
        set
        {
			if (propertyChangeChecks(this, _contactID, value,"ContactID"))
			{
				_contactID = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private int _contactItemID;
		

public int ContactItemID
	{
        get
        {
			return _contactItemID;
        }
        set
        {
			if (propertyChangeChecks(this, _contactItemID, value,"ContactItemID"))
			{
				_contactItemID = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private int _userID;
		

public int UserID
	{
        get
        {
			return _userID;
        }
        set
        {
			if (propertyChangeChecks(this, _userID, value,"UserID"))
			{
				_userID = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private int _groupID;
		

public int GroupID
	{
        get
        {
			return _groupID;
        }
        set
        {
			if (propertyChangeChecks(this, _groupID, value,"GroupID"))
			{
				_groupID = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private int _MSTeamsWebHookID;
		

public int MSTeamsWebHookID
	{
        get
        {
			return _MSTeamsWebHookID;
        }
        set
        {
			if (propertyChangeChecks(this, _MSTeamsWebHookID, value,"MSTeamsWebHookID"))
			{
				_MSTeamsWebHookID = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private int _contactTypeID;
		

public int ContactTypeID
	{
        get
        {
			return _contactTypeID;
        }
        set
        {
			if (propertyChangeChecks(this, _contactTypeID, value,"ContactTypeID"))
			{
				_contactTypeID = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

		

//#ConstructorsNoLocks
public TActionRecipient() : this(-1, eReadOptions.none)
  {
}

/// <summary>
/// Only a positive itemID reads the row. The parameterless constructor passes -1, so a new
/// recipient starts with every id at 0 and UseCustomRecipent false. History and locking are
/// switched off for this type.
/// </summary>
public TActionRecipient(int itemID, eReadOptions opt) : base(itemID,opt)

{
	_keepHistory = false;
	UseLockingForThisObject = false;
   if (itemID > 0  )  { ReadDatabase(); }
}



//#ObjectCachedContactItem
private TContactItem _contactItem;
/// <summary>
/// This flag is public so callers can reset it. While it is true, the getter returns the stored
/// item without reading again, even if ContactItemID has changed.
/// </summary>
public bool ContactItem_CACHED = false;
/// <summary>This is the contact item that will receive the message if a recipient contact id is used, or the missive itself if the missive is to have a recipient (missive) of this form</summary>
public TContactItem ContactItem
{
	get
	{
		// A RecordNotFoundException leaves the flag false, so the read is tried again on the next
		// access. An archived or deleted item is remembered as null. With ContactItemID at 0 or
		// below nothing is read, and the stored value (null at first) is returned.
		if(!ContactItem_CACHED && ContactItemID>0)
		{
			try {_contactItem = new TContactItem(ContactItemID,eReadOptions.Any_USE_WITH_CARE);
			if (_contactItem.ArchivedOrDeleted) _contactItem = null;
			ContactItem_CACHED = true;
			}
			catch (RecordNotFoundException){}
		}
		return _contactItem;
	}
}


// #CalculatedProperties


public bool UseSpecialRecipient
{
	get
	{
		// Example: with all five ids at 0 and UseCustomRecipent false, this returns true. Setting
		// GroupID to 5 makes it false. MSTeamsWebHookID and InternalLookUpRecipient are not part
		// of this test.
		return ContactID <= 0 && ContactItemID <= 0 && UserID <= 0 && GroupID <= 0 && ContactTypeID <= 0 && !UseCustomRecipent;
	}
}

//#ObjectCachedgroup


private TGroup _group;
public bool Group_CACHED = false;
/// <summary>To the members of a group</summary>
public TGroup Group
{
	get
	{
		// Follows the same rules as ContactItem. The read uses Any_USE_WITH_CARE, an archived or
		// deleted group becomes null, and a missing record is retried on the next access.
		if(!Group_CACHED && GroupID>0)
		{
			try {_group = new TGroup(GroupID,eReadOptions.Any_USE_WITH_CARE);
			if (_group.ArchivedOrDeleted) _group = null;
			Group_CACHED = true;
			}
			catch (RecordNotFoundException){}
		}
		return _group;
	}
}

#region "Generic"

//#Clone
public TActionRecipient CloneShallow()
{
	// MemberwiseClone copies field references. The clone therefore shares any cached TContactItem
	// and TGroup and carries over both _CACHED flags.
	return (TActionRecipient) MemberwiseClone();
}

#region TABLEAGENT FUNCTIONS

//#InheritedIfNeeded
public override TBase Root
{
       get
       { return FindRoot(typeof(TActionRecipient));}
}

//#GetList
	//#GetListAll
public static List<TActionRecipient> GetList()
{
	// Returns the rows produced by the query that Sql.Format builds over the whole table.
	// GetList(int) below narrows this to one action.
	return GetList<TActionRecipient>(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
}

//#GetListParent
public static List<TActionRecipient> GetList(int actionID)
{
	// TPropertyAction uses this to load its recipients, matching ActionID against the owning
	// action's ID.
	return GetList<TActionRecipient>(Sql.Format("select * from {0} where ActionID = {1} {!dad}", DatabaseTableName, actionID));
}


//#Delete
	//#ManualOrArchive
protected override eDeleteMethod DeleteMethod()
{
	// Deleting archives the row. This is why the cached lookups above treat ArchivedOrDeleted
	// objects as absent.
	return eDeleteMethod.Archive;
}

//#UpdateSpecific
protected override void UpdateSpecific(bool isDraft, int previousID)
{
	ArrayList c = new ArrayList();
	// DoUpdate takes the version by ref. Copying it out and writing it back after the call keeps
	// VersionNumber in step with the stored row.
	int thisVersionNumber = VersionNumber;
	// When no property changed and this is not a draft, nothing is written, and ID and
	// VersionNumber stay as they are.
	if (SomethingChanged || isDraft)
	{
	//Column Names
	c.Add(new columnInfo("ActionID", ActionID ));  
	c.Add(new columnInfo("RecipientDisplayName", RecipientDisplayName ));  
	c.Add(new columnInfo("RecipientSiteOrCompany", RecipientSiteOrCompany ));  
	c.Add(new columnInfo("RecipientCustomContactInfo", RecipientCustomContactInfo ));  
	c.Add(new columnInfo("UseCustomRecipent", UseCustomRecipent ));  
	c.Add(new columnInfo("ContactID", ContactID ));  
	c.Add(new columnInfo("ContactItemID", ContactItemID ));  
	c.Add(new columnInfo("UserID", UserID ));  
	c.Add(new columnInfo("GroupID", GroupID ));  
	c.Add(new columnInfo("InternalLookUpRecipient", InternalLookUpRecipient ));  
	c.Add(new columnInfo("MSTeamsWebHookID", MSTeamsWebHookID ));  
	c.Add(new columnInfo("ContactTypeID", ContactTypeID ));  
		// The returned ID replaces the current one, so a row saved for the first time receives its
		// database ID here.
		ID = DoUpdate(c, ref thisVersionNumber, isDraft);
		VersionNumber = thisVersionNumber;
	}
}
		


//#LoadDataSpecific
protected override void LoadDataSpecific(DbDataReader dr)
{
	// If the reader lacks a column, its indexer throws IndexOutOfRangeException, which leads to
	// MissingColumnError being called with the table name. Fields assigned before the missing
	// column keep their new values, and later fields keep their old ones.
	try {
		// The backing fields are assigned directly, so no setter, change check or
		// afterPropertyChanged runs while loading.
		_actionID = AssignValue(_actionID, dr["ActionID"]);
		_recepientDisplayName = AssignValue(_recepientDisplayName, dr["RecipientDisplayName"]);
		_recipientSiteOrCompany = AssignValue(_recipientSiteOrCompany, dr["RecipientSiteOrCompany"]);
		_recipientCustomContactInfo = AssignValue(_recipientCustomContactInfo, dr["RecipientCustomContactInfo"]);
		_useCustomRecipent = AssignValue(_useCustomRecipent, dr["UseCustomRecipent"]);
		_contactID = AssignValue(_contactID, dr["ContactID"]);
		_contactItemID = AssignValue(_contactItemID, dr["ContactItemID"]);
		_userID = AssignValue(_userID, dr["UserID"]);
		_groupID = AssignValue(_groupID, dr["GroupID"]);
		_MSTeamsWebHookID = AssignValue(_MSTeamsWebHookID, dr["MSTeamsWebHookID"]);
		_contactTypeID = AssignValue(_contactTypeID, dr["ContactTypeID"]);
		_InternalLookUpRecipient = AssignValue(_InternalLookUpRecipient, dr["InternalLookUpRecipient"]);
	}
	catch (IndexOutOfRangeException ex) { MissingColumnError(DatabaseTableName, ex.Message); }

}



//#End Generic

#endregion


#endregion


}
}
