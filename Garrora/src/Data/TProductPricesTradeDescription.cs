/*
 * Stores a named trade price description that trade price records point to through their
 * DescriptionID. ProductLinks gets those records through
 * TProductPricesTrade.GetListByDescriptionID the first time it is read and caches them. GetList
 * loads every description row and sorts the result by Description in memory. Saving writes only
 * the Description column, and deletes archive the record.
 */
using System;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Garrora.Data
{
	/// <summary>
	///
	/// Summary for TProductPricesTradeDescription
	///
    /// This class represents the table called [ProductPricesTradeDescription] in the database.
	///
    /// </summary>
	public class TProductPricesTradeDescription : TBase
	{
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TProductPricesTradeDescription)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TProductPricesTradeDescription)].FriendlyName;

		// *** FIELD DECLARATIONS ***
		
		private string				_Description;
		/// <summary>
		/// Filled on the first ProductLinks read; after that it is reused until ProductLinks_CACHED
		/// is cleared.
		/// </summary>
		private List<TProductPricesTrade>	_ProductLinks;
		[GarroraCacheFlag]
		public bool				ProductLinks_CACHED;
		
		// *** BASE OVERRIDES ***
		
		protected override string GetObjectFriendlyName  { get { return FriendlyName; } }
		protected override string GetDatabaseTableName  { get { return DatabaseTableName; } }
		
		// *** EXTERNAL FIELDS ***
		
		[DatabaseFieldName("Description")]
		public string Description
		{
			get 
			{ 
				// A null from the database reads as "", so sorting and display never meet null.
				if(_Description == null)
					return "";
				
				return _Description; 
			}
		    set { if(propertyChangeChecks(this, _Description, value, "Description")) { _Description = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
	    }

		public List<TProductPricesTrade> ProductLinks
		{
			get
			{
				if(!ProductLinks_CACHED)
				{
					// The query uses this object's ID. Trade prices added later are not included
					// until the flag is cleared.
					_ProductLinks = TProductPricesTrade.GetListByDescriptionID(this.ID);
					ProductLinks_CACHED = true;
				}
				return _ProductLinks;
			}
		}
		
		// *** CONSTRUCTORS ***
		
		public TProductPricesTradeDescription() : this(-1, eReadOptions.none) {}
		/// <summary>
		/// An ID above 0 reads the record. Otherwise the object starts unsaved, with history and
		/// locking turned off.
		/// </summary>
		public TProductPricesTradeDescription(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			_keepHistory = false;
			UseLockingForThisObject = false;
			if(ItemID > 0)
            {
                ReadDatabase();
            }
		}
		
		// *** GENERIC LIST SELECTOR ***

        public static List<TProductPricesTradeDescription> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", new object[] { DatabaseTableName }));
        }

        private static List<TProductPricesTradeDescription> GetList(string sqlText)
		{
			TProductPricesTradeDescription workObject = new TProductPricesTradeDescription();
			List<TProductPricesTradeDescription> itemsList = new List<TProductPricesTradeDescription>();
			DbContainer db = new DbContainer();
			// -1 means no row limit, so the break inside the loop never triggers.
			int iMaxObjectsToRead = -1;
			try
			{
				db = GetListStart(sqlText);
				if(db.dataReader == null)
                {
                    return itemsList;
                }

                int recordsAffected = 0;
				while(db.dataReader.Read())
				{
					recordsAffected++;
					workObject = new TProductPricesTradeDescription();
					workObject.LoadData(db.dataReader);
					itemsList.Add(workObject);
					if(iMaxObjectsToRead >= 0 && recordsAffected >= iMaxObjectsToRead)
                    {
                        break;
                    }
                }

                // Sorting happens after every row is read. It compares with the culture-sensitive
                // string.CompareTo, and never meets null because Description turns null into "".
                itemsList.Sort((TProductPricesTradeDescription a, TProductPricesTradeDescription b) => { return a.Description.CompareTo(b.Description); });
            }
			finally
			{
				GetListEnd(db);
			}
			return itemsList;
		}

        // *** DELETE ***
		
		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;		
		}
		
		
		// *** UPDATE ***
		
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{		
			ArrayList cols = new ArrayList();
			int versionNumberHolder = VersionNumber;

			// Only Description is written, and only when something changed or the save is a draft.
			if((SomethingChanged) || 
			   (isDraft))
			{
				cols.Add(new columnInfo("Description", Description));
				ID = DoUpdate(cols, ref versionNumberHolder, isDraft);
				VersionNumber = versionNumberHolder;
			}
		}
		
		// *** LOAD ***
		
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				_Description = AssignValue(_Description, dr["Description"]);
			}
			catch(IndexOutOfRangeException exc)
			{
				MissingColumnError(DatabaseTableName, exc.Message);
			}	
		}
	}
}
