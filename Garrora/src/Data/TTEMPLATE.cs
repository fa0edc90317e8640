/*
 * Keeps a record with a user ID, log type, log date and description, loaded from and saved to its
 * database table through TBase. A positive ID given to the constructor reads the row at once. Each
 * setter runs the change through propertyChangeChecks and afterPropertyChanged. UpdateSpecific
 * hands the four columns to DoUpdate, and LoadDataSpecific fills the fields back from a reader
 * row. GetList builds instances from a query and sorts them by Description; table and display
 * names are read once per type from TConst.ObjectMetadata.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using Core.Exceptions;
using System.Windows.Forms;
using System.Reflection;
using System.Data.Common;

namespace Garrora.Data
{
	// Item class.
				
	public class TTEMPLATE : TBase
	{
		private int		    _UserID;
		private int			_LogType;
		private DateTime	_LogDate;
		private string		_Description;
        
		#region Constructors
		
		public TTEMPLATE() : this( -1, eReadOptions.none )
		{
		}
		/// <summary>
		/// History is switched off before ReadDatabase so it already applies when the row loads. An
		/// ItemID of zero or less, such as the -1 passed by the parameterless constructor, leaves
		/// an empty object with nothing read.
		/// </summary>
		public TTEMPLATE( int ItemID, eReadOptions opt) : base( ItemID, opt )
		{
		    _keepHistory = false;
			if ( ItemID > 0 )
				ReadDatabase();
		}
		#endregion
					
		public int UserID
		{
			get{ return _UserID;} 
			set
			{ 
				if ( propertyChangeChecks( this, _UserID, value, "UserID" ) )  
				{
					_UserID = value; 
					// Inside a setter GetCurrentMethod().Name is the accessor's name, so this
					// passes "set_UserID", not "UserID".
					afterPropertyChanged( MethodInfo.GetCurrentMethod().Name ); 
				}
			}
		}
		public int LogType
		{
			get{ return _LogType;} 
			set
			{ 
				if ( propertyChangeChecks( this, _LogType, value, "LogType" ) )  
				{
					_LogType = value; 
					afterPropertyChanged( MethodInfo.GetCurrentMethod().Name ); 
				}
			}
		}
		public DateTime LogDate
		{
			get{ return _LogDate;} 
			set
			{ 
				if ( propertyChangeChecks( this, _LogDate, value, "LogDate" ) )  
				{
					_LogDate = value; 
					afterPropertyChanged( MethodInfo.GetCurrentMethod().Name ); 
				}
			}
		}
		[DatabaseFieldName("Description")]
		public string Description
		{
			get{ return _Description;} 
			set
			{ 
				if ( propertyChangeChecks( this, _Description, value, "Description" ) )  
				{
					_Description = value; 
					afterPropertyChanged( MethodInfo.GetCurrentMethod().Name ); 
				}
			}
		}

		
		public static List<TTEMPLATE> GetList()
		{
			return GetList(Sql.Format("select * from {0} ",DatabaseTableName));
		}
        	
		/// <summary>
		/// Each row from sqlText becomes a new instance. A null reader returns the empty list, and
		/// the finally block still calls GetListEnd on that early return. With iMax at -1 the count
		/// check never ends the loop, so all rows are read. The list is then ordered by Description
		/// with string.CompareTo.
		/// </summary>
		private static List<TTEMPLATE> GetList( String sqlText )
		{
			TTEMPLATE s = new TTEMPLATE();
			List<TTEMPLATE> list = new List<TTEMPLATE>();
			TSuperBase.DbContainer dbC = new TSuperBase.DbContainer();
			int iMax = -1;
			try
			{
				dbC = GetListStart( sqlText );
				if (dbC.dataReader == null)
					return list;
				int iCount = 0;
				while (dbC.dataReader.Read()) 
				{
					iCount++;
					s = new TTEMPLATE();
					s.LoadData( dbC.dataReader );
					list.Add(s);
					if ( iMax >= 0 && iCount >= iMax )
						break;
				}
                list.Sort((x, y) => x.Description.CompareTo(y.Description));
			}
			finally{ GetListEnd( dbC ); }
			return list;
		}

        /// <summary>
        /// Tells the base class to use its Archive delete method for this type.
        /// </summary>
        protected override eDeleteMethod DeleteMethod() 
		{ 
			return eDeleteMethod.Archive;
		}

		/// <summary>
		/// Writes only when a property changed or a draft is being saved. DoUpdate takes the
		/// version by reference and returns the row ID, which replaces ID so a newly added object
		/// picks up its key.
		/// </summary>
		protected override void UpdateSpecific( bool isDraft, int previousID )
		{
			ArrayList paramList = new ArrayList();
			int ver = VersionNumber;
			if (SomethingChanged || isDraft)
			{
				paramList.Add(new columnInfo("UserID",UserID)); 
				paramList.Add(new columnInfo("LogType",LogType)); 
				paramList.Add(new columnInfo("LogDate",LogDate)); 
				paramList.Add(new columnInfo("Description",Description)); 
				ID = DoUpdate( paramList, ref ver, isDraft);
				VersionNumber = ver;
			}
		}

		/// <summary>
		/// Each field gets its column through AssignValue, given the field's current value. A
		/// missing column makes the reader's name indexer throw IndexOutOfRangeException, which
		/// goes to MissingColumnError; fields assigned before that column keep their new values.
		/// </summary>
		protected override	 void LoadDataSpecific( DbDataReader dr )
		{
			try
			{
				_UserID       = AssignValue(_UserID      ,dr["UserID"      ]);
				_LogType      = AssignValue(_LogType     ,dr["LogType"     ]);
				_LogDate      = AssignValue(_LogDate     ,dr["LogDate"     ]);
				_Description  = AssignValue(_Description ,dr["Description" ]);
			}
			catch (IndexOutOfRangeException e )
			{
				MissingColumnError( DatabaseTableName, e.Message );
			}
		}

		protected override string GetObjectFriendlyName{get{return FriendlyName;}}
		protected override string GetDatabaseTableName {get{return DatabaseTableName;}}
		/// <summary>
		/// Static initializers run once when the type is first used; the two overrides above hand
		/// these names to the base class.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[ typeof(TTEMPLATE) ].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[ typeof(TTEMPLATE) ].FriendlyName;
	}
}
