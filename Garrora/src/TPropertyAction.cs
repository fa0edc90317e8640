/*
 * Maps a row describing an action attached to a property change. The row holds an enabled flag, an
 * action type, a subject, a sender, HTML, plain and formatted bodies, an optional print template
 * and a list of TActionRecipient children. The recipients are read on first access through
 * TActionRecipient.GetList(ID) and kept in one list that also holds children marked deleted in
 * memory. UpdateSpecific first stores this object's own columns, then walks the loaded children:
 * it adds new ones, points changed ones at this action's ID and saves them, and deletes those
 * marked deleted. The action type is stored as its enum name and parsed back on load.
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
using System.Linq;namespace Garrora.Data
{
public class TPropertyAction : TBase

{

	public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPropertyAction)].DatabaseTable;
	public static string FriendlyName = TConst.ObjectMetadata[typeof(TPropertyAction)].FriendlyName;

	protected override string GetObjectFriendlyName
	{
		get
		{
			return FriendlyName;
		}
	}


	protected override string GetDatabaseTableName
	{
		get
		{
			return DatabaseTableName;
		}
	}

//#Columns


private int _printTemplateID;
/// <summary>Will either be 0, in which case use message/subject settings in this object, or it will be a pointer to a TPrintTemplate object which is a report</summary>
public int PrintTemplateID
{
	get
	{
		return _printTemplateID;
	}
	set
	{
		if(propertyChangeChecks(this, _printTemplateID, value,"PrintTemplateID"))
		{
			_printTemplateID = value;
			afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
		}
	}
}

	
	private int _propertyChangeID;
		

public int PropertyChangeID
	{
        get
        {
			return _propertyChangeID;
        }
        set
        {
			if (propertyChangeChecks(this, _propertyChangeID, value,"PropertyChangeID"))
			{
				_propertyChangeID = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private bool _actionEnabled;
		

public bool ActionEnabled
	{
        get
        {
			return _actionEnabled;
        }
        set
        {
			if (propertyChangeChecks(this, _actionEnabled, value,"ActionEnabled"))
			{
				_actionEnabled = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private ePropertyActionType _propertyActionType;
		

public ePropertyActionType PropertyActionType
	{
        get
        {
			return _propertyActionType;
        }
        set
        {
			if (propertyChangeChecks(this, _propertyActionType, value,"PropertyActionType"))
			{
				_propertyActionType = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private string _messageHTML;
		

///<Summary>The content of the message that will be sent out</Summary>
[DatabaseFieldName("MessageHTML")]
public string MessageHTML
	{
        get
        {
			return _messageHTML;
        }
        set
        {
			if (propertyChangeChecks(this, _messageHTML, value,"MessageHTML"))
			{
				_messageHTML = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private string _messagePlainText;
		

[DatabaseFieldName("MessagePlainText")]
public string MessagePlainText
	{
        get
        {
			return _messagePlainText;
        }
        set
        {
			if (propertyChangeChecks(this, _messagePlainText, value,"MessagePlainText"))
			{
				_messagePlainText = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private string _messageFormattedText;
		

[DatabaseFieldName("MessageFormattedText")]
public string MessageFormattedText
	{
        get
        {
			return _messageFormattedText;
        }
        set
        {
			if (propertyChangeChecks(this, _messageFormattedText, value,"MessageFormattedText"))
			{
				_messageFormattedText = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private string _subject;
		

public string Subject
	{
        get
        {
			return _subject;
        }
        set
        {
			if (propertyChangeChecks(this, _subject, value,"Subject"))
			{
				_subject = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private string _fromEmail;
		

public string FromEmail
	{
        get
        {
			return _fromEmail;
        }
        set
        {
			if (propertyChangeChecks(this, _fromEmail, value,"FromEmail"))
			{
				_fromEmail = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

	        
	
	private bool _includeGarroraCert;
		

public bool IncludeGarroraCert
	{
        get
        {
			return _includeGarroraCert;
        }
        set
        {
			if (propertyChangeChecks(this, _includeGarroraCert, value,"IncludeGarroraCert"))
			{
				_includeGarroraCert = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
        }
	}

		

//#ConstructorsNoLocks
public TPropertyAction() : this(-1, eReadOptions.none)
  {
}

/// <summary>
/// Only a positive itemID loads the row. The recipients are not read here but on first access.
/// </summary>
public TPropertyAction(int itemID, eReadOptions opt) : base(itemID,opt)

{
	_keepHistory = false;
	UseLockingForThisObject = false;
   if (itemID > 0  )  { ReadDatabase(); }
}



//#ObjectCachedActionRecipients

private List<TActionRecipient> _actionRecipientsIncludingDeleted;
/// <summary>
/// While this is false, the next read of ActionRecipientsIncludingDeleted reloads the children from
/// the database and discards the list held in memory.
/// </summary>
[GarroraCacheFlag]
public bool ActionRecipients_CACHED = false;
/// <summary>People who receive the action</summary>
public List<TActionRecipient> ActionRecipients
{
	get
	{
		// FindAll builds a new list on every access, so adding to or removing from the result does
		// not change the children. New recipients must go into ActionRecipientsIncludingDeleted to
		// be saved.
		return ActionRecipientsIncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
	}

}
//#ObjectCachedPrintTemplate


private TPrintTemplate _printTemplate;
public bool PrintTemplate_CACHED = false;
public TPrintTemplate PrintTemplate
{
	get
	{
		// Once cached, the template stays even if PrintTemplateID changes later, until
		// PrintTemplate_CACHED is reset. A read that throws RecordNotFoundException is not cached
		// and is retried on the next access. An id of 0 or below returns null without setting the
		// flag.
		if(!PrintTemplate_CACHED)
		{
			if (_printTemplateID > 0)
				try {
					_printTemplate = new TPrintTemplate(_printTemplateID,eReadOptions.Active);
					PrintTemplate_CACHED = true;
				}
				catch (RecordNotFoundException){}
			else
			{_printTemplate = null;}
		}
		return _printTemplate;
	}
}


//#ObjectAllChildren
public List<TActionRecipient> ActionRecipientsIncludingDeleted
{
	get
	{

		// The empty list created here is kept only when the flag is already true. Otherwise it is
		// replaced at once by the database rows.
		if (_actionRecipientsIncludingDeleted == null)
		{
			_actionRecipientsIncludingDeleted = new List<TActionRecipient>();
		}
		if (ActionRecipients_CACHED)
		{
			return _actionRecipientsIncludingDeleted;
		}else{
			// This reload also replaces any list assigned through the setter, unless
			// ActionRecipients_CACHED was set to true first.
			_actionRecipientsIncludingDeleted = TActionRecipient.GetList(ID);
			ActionRecipients_CACHED = true;
			return _actionRecipientsIncludingDeleted;
		}

	}
	set
	{
		// The setter does not set ActionRecipients_CACHED. Set the flag as well, or the assigned
		// list is replaced on the next read.
		_actionRecipientsIncludingDeleted = value;
	}
}


//#ObjectDummies
public TPropertyChange PropertyChange
{
	get
	{
		// Nothing is cached here: each access constructs a new TPropertyChange with the Active
		// option.
		return new TPropertyChange(PropertyChangeID, eReadOptions.Active);
	}
}

#region "Generic"

//#Clone
public TPropertyAction CloneShallow()
{
	// The clone shares the same recipient list object and cached PrintTemplate with this object,
	// so changes made to children through either one are seen by both.
	return (TPropertyAction) MemberwiseClone();
}

#region TABLEAGENT FUNCTIONS

//#InheritedIfNeeded
public override TBase Root
{
	get
		{ return FindRoot(typeof(TPropertyAction));}
}

//#GetList
	//#GetListAll
public static List<TPropertyAction> GetList()
{
	return GetList<TPropertyAction>(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
}

//#GetListParent
public static List<TPropertyAction> GetList(int propertyChangeID)
{
	// Recipients are matched to an action the same way, through ActionID, one level down.
	return GetList<TPropertyAction>(Sql.Format("select * from {0} where PropertyChangeID = {1} {!dad}", DatabaseTableName, propertyChangeID));
}


//#Delete
	//#ManualOrArchive
protected override eDeleteMethod DeleteMethod()
{
	// Both this action and its recipients archive their rows on delete rather than removing them.
	return eDeleteMethod.Archive;
}
//#Cancel
public override void Cancel()
{
	base.Cancel();
}

//#UpdateSpecific
protected override void UpdateSpecific(bool isDraft, int previousID)
{
	ArrayList c = new ArrayList();
	int thisVersionNumber = VersionNumber;
	if (SomethingChanged || isDraft)
	{
		//Column Names
		c.Add(new columnInfo("PropertyChangeID", PropertyChangeID ));  
		// The body columns are named Message_PlainText, Message_HTML and Message_Formatted, unlike
		// the properties. LoadDataSpecific reads the same names, so the two methods must stay
		// matched.
		c.Add(new columnInfo("Message_PlainText", MessagePlainText ));
		c.Add(new columnInfo("Subject", Subject ));  
		c.Add(new columnInfo("FromEmail", FromEmail ));  
		c.Add(new columnInfo("Message_HTML", MessageHTML ));
		// The enum is saved by name, and LoadDataSpecific parses that name back
		// case-insensitively.
		c.Add(new columnInfo("PropertyActionType", PropertyActionType.ToString() ));  
		c.Add(new columnInfo("ActionEnabled", ActionEnabled ));  
		c.Add(new columnInfo("PrintTemplateID", PrintTemplateID ));  
		c.Add(new columnInfo("Message_Formatted", MessageFormattedText));
		c.Add(new columnInfo("IncludeGarroraCert", IncludeGarroraCert ));  
		// The ID set here is the one the children below receive, so on a first save they point at
		// the new row. Example: a new action saved as ID 42 gives each changed child ActionID 42.
		ID = DoUpdate(c, ref thisVersionNumber, isDraft);
		VersionNumber = thisVersionNumber;
	}

	// Only a list already loaded or assigned is walked, so children that were never read are left
	// untouched. This loop runs even when the action itself had no change.
	if (_actionRecipientsIncludingDeleted != null)
	{
		foreach (TActionRecipient child in _actionRecipientsIncludingDeleted)
		{
			// A new child is added first, then its ActionID is set and it is updated. A child with
			// ID at 0 or below that is also marked deleted matches neither branch, so it is never
			// stored.
			if (child.SomethingChangedDeep && !child.InMemoryDeleted)
			{
				if (child.ID <= 0)
				{
					child.Add(false);
				}
				child.ActionID = ID;
				child.Update();

			}
			//DELETE not add
			if ((child.ID > 0 && child.InMemoryDeleted))
			{
				// Delete on a recipient archives its row, as TActionRecipient.DeleteMethod
				// specifies.
				child.Delete();
			}
		}
	}
}
		


//#LoadDataSpecific
protected override void LoadDataSpecific(DbDataReader dr)
{
	// A missing column throws IndexOutOfRangeException, which leads to MissingColumnError. Fields
	// read before the missing column keep their new values, and later fields keep their old ones.
	try {
	_propertyChangeID = AssignValue(_propertyChangeID, dr["PropertyChangeID"]);
	_messagePlainText = AssignValue(_messagePlainText, dr["Message_PlainText"]);
	_messageHTML = AssignValue(_messageHTML, dr["Message_HTML"]);
	_actionEnabled = AssignValue(_actionEnabled, dr["ActionEnabled"]);
	_subject = AssignValue(_subject, dr["Subject"]);
	_fromEmail = AssignValue(_fromEmail, dr["FromEmail"]);
	_printTemplateID = AssignValue(_printTemplateID, dr["PrintTemplateID"]);
	_messageFormattedText = AssignValue(_messageFormattedText, dr["Message_Formatted"]);
	// The value is read into a string first because the column holds the enum member's name.
	string tmp = "";
	tmp = AssignValue(tmp, dr["PropertyActionType"]);
	// A null name raises ArgumentNullException, which is ignored and leaves the previous action
	// type in place.
	try {_propertyActionType = (ePropertyActionType) Enum.Parse(typeof(ePropertyActionType), tmp, true);}
	catch (ArgumentNullException){ }
		_includeGarroraCert = AssignValue(_includeGarroraCert, dr["IncludeGarroraCert"]);
	}
	catch (IndexOutOfRangeException ex) {MissingColumnError(DatabaseTableName, ex.Message);}
}



//#End Generic

#endregion


#endregion

}
}
