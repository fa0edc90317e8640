/*
 * Holds one tax code row and moves it between the database and the accounting-link fields it
 * carries. Each setter passes through propertyChangeChecks and, when allowed, writes the field and
 * calls afterPropertyChanged, while LoadDataSpecific fills the same fields straight from a data
 * reader without those calls. UpdateSpecific sends every column to DoUpdate only when something
 * changed or a draft is being saved, and it stores DRCRate as 0 unless DRC is set. The static
 * GetList reads all rows and sorts them by Code, and InsertDefaults seeds a fixed set of codes
 * through Add, the setters and Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using System.Transactions;

using Core;
using Core.Exceptions;
using Garrora.Interfaces;

namespace Garrora.Data
{
    /// <summary>
    /// Object TaxCode.  Inherited from TBase.
    /// </summary>
    public class TTaxCode : TBase
    {
		/// <summary>
		/// Kept between 0 and 99 by the Code setter; rows loaded from the database skip that check.
		/// </summary>
		private int _Code;
		private decimal _TaxRate;
		private bool _InUse;
		private string _Description;
		private string _QBListID;
		private string _QBDescription;
		private string _XeroTaxTypeSales;
		private string _XeroTaxTypeDescriptionSales;
		private string _XeroTaxTypePurchases;
		private string _XeroTaxTypeDescriptionPurchases;
		private string _QBOSalesTaxCodeID;
		private string _QBOSalesTaxRateID;
		private string _QBOPurchaseTaxCodeID;
		private string _QBOPurchaseTaxRateID;
		/// <summary>
		/// When false, UpdateSpecific writes 0 to the DRCRate column whatever _DRCRate holds.
		/// </summary>
		private bool _DRC;
		private decimal _DRCRate;

		#region Factory

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public TTaxCode() : this(-1, TBase.eReadOptions.none) { }

        /// <summary>
        /// Constructor which assigns the ID and optionally REads the database.
        /// </summary>
        public TTaxCode(Int32 ItemID, TBase.eReadOptions opt) : base(ItemID, opt)
        {
            // Cleared before any read, so the flag is already false when ReadDatabase runs.
            _keepHistory = false;
            // The default constructor passes -1, so a new, unsaved object never reads the
            // database; any positive ID is read at once.
            if (ItemID > 0)
                ReadDatabase();
        }

        #endregion
        #region Accessors

		public String QBListID
		{
			get
			{
				return this._QBListID;
			}
			set
			{
				// The same pattern runs through every setter in this class: the field is written
				// and afterPropertyChanged is called only when propertyChangeChecks returns true
				// for the old and new value.
				if (( // Checks
						(propertyChangeChecks(this, this._QBListID, value, "QBListID"))
							))
				{ // Changes

					this._QBListID = value;

					// Called from inside the setter, GetCurrentMethod().Name gives the accessor's
					// method name (set_QBListID) rather than the bare property name.
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public String QBDescription
		{
			get
			{
				return this._QBDescription;
			}
			set
			{
				if (( // Checks
						(propertyChangeChecks(this, this._QBDescription, value, "QBDescription"))
							))
				{ // Changes

					this._QBDescription = value;

					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public String XeroTaxTypeSales
		{
			get
			{
				return this._XeroTaxTypeSales;
			}
			set
			{
				if (( // Checks
						(propertyChangeChecks(this, this._XeroTaxTypeSales, value, "XeroTaxTypeSales"))
							))
				{ // Changes

					this._XeroTaxTypeSales = value;

					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public String XeroTaxTypeDescriptionSales
		{
			get
			{
				return this._XeroTaxTypeDescriptionSales;
			}
			set
			{
				if (( // Checks
						(propertyChangeChecks(this, this._XeroTaxTypeDescriptionSales, value, "XeroTaxTypeDescriptionSales"))
							))
				{ // Changes

					this._XeroTaxTypeDescriptionSales = value;

					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public String XeroTaxTypePurchases
		{
			get
			{
				return this._XeroTaxTypePurchases;
			}
			set
			{
				if (( // Checks
						(propertyChangeChecks(this, this._XeroTaxTypePurchases, value, "XeroTaxTypePurchases"))
							))
				{ // Changes

					this._XeroTaxTypePurchases = value;

					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public String XeroTaxTypeDescriptionPurchases
		{
			get
			{
				return this._XeroTaxTypeDescriptionPurchases;
			}
			set
			{
				if (( // Checks
						(propertyChangeChecks(this, this._XeroTaxTypeDescriptionPurchases, value, "XeroTaxTypeDescriptionPurchases"))
							))
				{ // Changes

					this._XeroTaxTypeDescriptionPurchases = value;

					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public String QBOSalesTaxCodeID
		{
			get
			{
				return this._QBOSalesTaxCodeID;
			}
			set
			{
				if (( // Checks
						(propertyChangeChecks(this, this._QBOSalesTaxCodeID, value, "QBOSalesTaxCodeID"))
							))
				{ // Changes

					this._QBOSalesTaxCodeID = value;

					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public String QBOSalesTaxRateID
		{
			get
			{
				return this._QBOSalesTaxRateID;
			}
			set
			{
				if (( // Checks
						(propertyChangeChecks(this, this._QBOSalesTaxRateID, value, "QBOSalesTaxRateID"))
							))
				{ // Changes

					this._QBOSalesTaxRateID = value;

					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public String QBOPurchaseTaxCodeID
		{
			get
			{
				return this._QBOPurchaseTaxCodeID;
			}
			set
			{
				if (( // Checks
						(propertyChangeChecks(this, this._QBOPurchaseTaxCodeID, value, "QBOPurchaseTaxCodeID"))
							))
				{ // Changes

					this._QBOPurchaseTaxCodeID = value;

					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public String QBOPurchaseTaxRateID
		{
			get
			{
				return this._QBOPurchaseTaxRateID;
			}
			set
			{
				if (( // Checks
						(propertyChangeChecks(this, this._QBOPurchaseTaxRateID, value, "QBOPurchaseTaxRateID"))
							))
				{ // Changes

					this._QBOPurchaseTaxRateID = value;

					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public Boolean DRC
		{
			get
			{
				return this._DRC;
			}
			set
			{
				if (( // Checks
						(propertyChangeChecks(this, this._DRC, value, "DRC"))
							))
				{ // Changes

					this._DRC = value;

					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public Decimal DRCRate
		{
			get
			{
				return this._DRCRate;
			}
			set
			{
				if (( // Checks
						(propertyChangeChecks(this, this._DRCRate, value, "DRCRate"))
							))
				{ // Changes

					this._DRCRate = value;

					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		#region Extended Properties

		/// <summary>
		/// Joins the QBO sales code and rate IDs with an underscore; for example, code 10 and rate
		/// 3 give "10_3", and two nulls give "_".
		/// </summary>
		public string QBOSalesTaxKey
		{
			get { return string.Format("{0}_{1}", QBOSalesTaxCodeID, QBOSalesTaxRateID); }
			set 
			{
				// Both IDs are cleared through their setters first, so null, an empty string or
				// any value that does not split into exactly two parts leaves them empty; "10_3_1"
				// splits into three parts and so sets nothing.
				QBOSalesTaxCodeID = String.Empty;
				QBOSalesTaxRateID = String.Empty;
				if (!String.IsNullOrEmpty(value))
				{
					var items = value.Split('_');
					if (items.Length == 2)
					{
						QBOSalesTaxCodeID = items[0];
						QBOSalesTaxRateID = items[1];
					}
				}
			}
		}

		/// <summary>
		/// Works like QBOSalesTaxKey but on the purchase code and rate IDs, with the same clearing
		/// and two-part rule in the setter.
		/// </summary>
		public string QBOPurchaseTaxKey
		{
			get { return string.Format("{0}_{1}", QBOPurchaseTaxCodeID, QBOPurchaseTaxRateID); }
			set
			{
				QBOPurchaseTaxCodeID = String.Empty;
				QBOPurchaseTaxRateID = String.Empty;
				if (!String.IsNullOrEmpty(value))
				{
					var items = value.Split('_');
					if (items.Length == 2)
					{
						QBOPurchaseTaxCodeID = items[0];
						QBOPurchaseTaxRateID = items[1];
					}
				}
			}
		}

		#endregion
		/// <summary>
		/// The TaxCode column.
		/// </summary>
		public int Code
		{
			get
			{
				return this._Code;
			}
			set
			{
				if ( // Checks
						(propertyChangeChecks(this, this._Code, value, "Code"))
					)
				{ // Changes

					// A value outside 0–99, such as 100 or -1, leaves _Code as it was, yet
					// afterPropertyChanged still runs because the range test sits inside the
					// checked block.
					if ((value >= 0) && (value <= 99))
						this._Code = value;

					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// The TaxRate column.
		/// </summary>
		public decimal TaxRate
		{
			get
			{
				return this._TaxRate;
			}
			set
			{
				if ( // Checks
						(propertyChangeChecks(this, this._TaxRate, value, "TaxRate"))
					)
				{ // Changes

					this._TaxRate = value;

					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// The InUse column.
		/// </summary>
		public bool InUse
		{
			get
			{
				return this._InUse;
			}
			set
			{
				if ( // Checks
						(propertyChangeChecks(this, this._InUse, value, "InUse"))
					)
				{ // Changes

					this._InUse = value;

					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// The Description column.
		/// </summary>
		[DatabaseFieldName("Description")]
		public string Description
		{
			get
			{
				// A null field reads as an empty string, so the display properties and
				// UpdateSpecific never see null here.
				if (this._Description == null)
					return ("");
				else
					return (this._Description);
			}
			set
			{
				if ( // Checks
						 (propertyChangeChecks(this, this._Description, value, "Description"))
					) 
				{ // Changes

					this._Description = value;

					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		#region Display Properties

		public string TaxRateText
		{
			get
			{
				// decimal.ToString keeps the stored scale and uses the current culture, so 20.0M
				// shows as "20.0%" and 5M as "5%".
				return this.TaxRate.ToString() + "%";
			}
		}

		public string DescriptionAndRate
		{
			get
			{
				// For code 1, rate 20.0 and description "Standard rate transactions", this gives
				// "1 : (20.0%) Standard rate transactions".
				return this.Code.ToString() + " : (" + this.TaxRate.ToString() + "%) " + this.Description;
			}
		}

		public string CodeAndDescription
		{
			get
			{
				// Same layout without the rate, for example "5 : Lower Rate".
				return this.Code.ToString() + " : " + this.Description;
			}
		}

		#endregion

		#endregion
		#region Static Gets & Lists

		/// <summary>
		/// Read from TConst.ObjectMetadata once when the type is initialised; the two overrides
		/// below hand these values to the base class.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TTaxCode)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TTaxCode)].FriendlyName;
		protected override string GetObjectFriendlyName { get { return FriendlyName; } }
		protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        /// <summary>
        /// A Static version of GetList which returns all TaxCode objects sorted by Code.
        /// </summary>
        public static List<TTaxCode> GetList()
        {
            // Build SQL
            String sqlText = Sql.Format("select * from {0} where 1=1 {!dad}", TTaxCode.DatabaseTableName);

            // The query has no ordering clause; the private GetList sorts the result by Code in
            // memory.
            return GetList(sqlText);
        }

		/// <summary>
		/// Gets the ID from the code, nulls become -1.
		/// </summary>
		/// <param name="code">the code</param>
		public static int GetIDFromCode(int code)
		{
			// Callers get -1 rather than an exception when no ID value comes back, so test for a
			// negative result before using it.
			int? id = Sql.ExecuteGetFirstValue(Sql.Format("select id from {0} where Code={1} {!dad}", DatabaseTableName, code));

			if (id.HasValue)
				return id.Value;
			else
				return -1;
		}


		/// <summary>
		/// A Static version of GetList which gets the whole list from sqlText.
		/// </summary>
		private static List<TTaxCode> GetList(String sqlText)
		{
			// Vars
			TTaxCode BaseItem = new TTaxCode();
			// Starts empty and is returned as is when the reader is null, so callers get an empty
			// list rather than null.
			List<TTaxCode> myItems = new List<TTaxCode>();

			// Get the data container.
			TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
			// Left at -1, so the break test below never fires and every row is read; a positive
			// value would cap the list at that many items.
			Int32 GetTopX = -1; // Negative reads ALL records

		   
        try
        {
            // If this call throws, dbc is still the empty container made above, and the finally
            // block passes that container to GetListEnd.
            dbc = TSuperBase.GetListStart(sqlText, null, null, false);
            
            // Sanity Check
            if (dbc.dataReader == null)
                return myItems;

            Int32 ListSize = 0;

            while (dbc.dataReader.Read())
            {
                // Get info
                ListSize += 1;

                // Create a temp object with the dataset info
                BaseItem = new TTaxCode();
                // A new object per row keeps list items from sharing state; the BaseItem made
                // before the loop is replaced on the first row.
                BaseItem.LoadData(dbc.dataReader, false); // False, Asssign the info to the base object.
                // Add it to the list
                myItems.Add(BaseItem);

                // Should the list be exited?
                if ((GetTopX >= 0) && (ListSize >= GetTopX))
                    break;
            }

            // Sorts ascending by Code, so codes read as 9, 1, 20 come out as 1, 9, 20; List.Sort
            // is not stable, so rows with equal codes may come out in any order.
            myItems.Sort((a, b) => a.Code.CompareTo(b.Code));
        }
        finally
        {
            // Runs on every exit, including the early return for a null reader and any exception
            // from reading or loading rows.
            TSuperBase.GetListEnd(dbc, null);
        }
      

            return myItems;
        }


		#endregion
		#region BaseClass Overrides

		/// <summary>
		/// Tells the base class to use its Archive delete method for tax codes.
		/// </summary>
		protected override TBase.eDeleteMethod DeleteMethod() { return TBase.eDeleteMethod.Archive; }

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			// This object needs to be saved to the database

			// Arguements for the object
			ArrayList cols = new ArrayList();
			// Passed by reference so DoUpdate can return the new version number, which is copied
			// back to VersionNumber after the write.
			int retVersion = this.VersionNumber;

			// With no change and no draft, nothing is written, and ID and VersionNumber stay as
			// they were.
			if ((this.SomethingChanged == true) || (isDraft == true))
			{
				// Specify the columns which can be inserted / updated
				cols.Add(new TBase.columnInfo("Code", this.Code));
				cols.Add(new TBase.columnInfo("TaxRate", this.TaxRate));
				cols.Add(new TBase.columnInfo("InUse", this.InUse));
				cols.Add(new TBase.columnInfo("Description", this.Description));
				cols.Add(new TBase.columnInfo("QBListID", this.QBListID));
				cols.Add(new TBase.columnInfo("QBDescription", this.QBDescription));
				cols.Add(new TBase.columnInfo("XeroTaxTypeSales", this.XeroTaxTypeSales));
				cols.Add(new TBase.columnInfo("XeroTaxTypeDescriptionSales", this.XeroTaxTypeDescriptionSales));
				cols.Add(new TBase.columnInfo("XeroTaxTypePurchases", this.XeroTaxTypePurchases));
				cols.Add(new TBase.columnInfo("XeroTaxTypeDescriptionPurchases", this.XeroTaxTypeDescriptionPurchases));
				cols.Add(new TBase.columnInfo("QBOSalesTaxCodeID", this.QBOSalesTaxCodeID));
				cols.Add(new TBase.columnInfo("QBOSalesTaxRateID", this.QBOSalesTaxRateID));
				cols.Add(new TBase.columnInfo("QBOPurchaseTaxCodeID", this.QBOPurchaseTaxCodeID));
				cols.Add(new TBase.columnInfo("QBOPurchaseTaxRateID", this.QBOPurchaseTaxRateID));
				cols.Add(new TBase.columnInfo("DRC", this.DRC));
				// Only a DRC code stores its rate; a non-DRC code with DRCRate 5 in memory is
				// saved with 0, and the object keeps 5 until it is read again.
				if(!this.DRC)
					cols.Add(new TBase.columnInfo("DRCRate", 0));
				else
					cols.Add(new TBase.columnInfo("DRCRate", this.DRCRate));

				// Do the insert/update
				this.ID = base.DoUpdate(cols, ref retVersion, isDraft);

				// Return the version number
				this.VersionNumber = retVersion;
				return;
			}
		}


		/// <summary>
		/// Writes the private fields directly, so loading skips the propertyChangeChecks and
		/// afterPropertyChanged calls that the setters make.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				// assign
				this._Code = TBase.AssignValue(this._Code, dr["Code"]);
				this._TaxRate = TBase.AssignValue(this._TaxRate, dr["TaxRate"]);
				this._InUse = TBase.AssignValue(this._InUse, dr["InUse"]);
				this._Description = TBase.AssignValue(this._Description, dr["Description"]);
				this._QBListID = TBase.AssignValue(this._QBListID, dr["QBListID"]);
				this._QBDescription = TBase.AssignValue(this._QBDescription, dr["QBDescription"]);
				this._XeroTaxTypeSales = TBase.AssignValue(this._XeroTaxTypeSales, dr["XeroTaxTypeSales"]);
				this._XeroTaxTypeDescriptionSales = TBase.AssignValue(this._XeroTaxTypeDescriptionSales, dr["XeroTaxTypeDescriptionSales"]);
				this._XeroTaxTypePurchases = TBase.AssignValue(this._XeroTaxTypePurchases, dr["XeroTaxTypePurchases"]);
				this._XeroTaxTypeDescriptionPurchases = TBase.AssignValue(this._XeroTaxTypeDescriptionPurchases, dr["XeroTaxTypeDescriptionPurchases"]);
				this._QBOSalesTaxCodeID = TBase.AssignValue(this._QBOSalesTaxCodeID, dr["QBOSalesTaxCodeID"]);
				this._QBOSalesTaxRateID = TBase.AssignValue(this._QBOSalesTaxRateID, dr["QBOSalesTaxRateID"]);
				this._QBOPurchaseTaxCodeID = TBase.AssignValue(this._QBOPurchaseTaxCodeID, dr["QBOPurchaseTaxCodeID"]);
				this._QBOPurchaseTaxRateID = TBase.AssignValue(this._QBOPurchaseTaxRateID, dr["QBOPurchaseTaxRateID"]);
				this._DRC = TBase.AssignValue(this._DRC, dr["DRC"]);
				this._DRCRate = TBase.AssignValue(this._DRCRate, dr["DRCRate"]);
			}
			catch (IndexOutOfRangeException ex)
			{
				// DbDataReader throws IndexOutOfRangeException for an unknown column name; fields
				// assigned before the missing column keep their new values, and the rest keep
				// their old ones.
				MissingColumnError(DatabaseTableName, ex.Message);
				return;
			}
		}

		#endregion
		#region Helper Methods

		/// <summary>
		/// Add runs before any property is set and Update runs after all of them; the new row's ID
		/// is returned.
		/// </summary>
		private static int InsertDefaultItem(int code, string desc, decimal rate, bool DRC= false, decimal DRCRate=0)
		{
			bool inUse = true;

			TTaxCode t = new TTaxCode();
			t.Add();
			t.Code = code;
			t.TaxRate = rate;
			t.Description = desc;
			t.InUse = inUse;
			t.DRC = DRC;
			t.DRCRate = DRCRate;
			t.Update();

			return t.ID;
		}

		/// <summary>
		/// Seeds eleven codes in the order written; a GarroraKeyViolation from any insert ends the
		/// run, so codes after the failing one are not attempted.
		/// </summary>
		public static void InsertDefaults()
		{
			try
			{
				InsertDefaultItem(0, "Zero rated transactions", 0.0M);
				// Standard rate is stored as 20.0, so TaxRateText shows "20.0%".
				InsertDefaultItem(1, "Standard rate transactions", 20.0M);
				InsertDefaultItem(2, "Exempt transactions", 0.0M);
				InsertDefaultItem(9, "Non-vatable tax code", 0.0M);
				InsertDefaultItem(4, "Sales of goods to VAT registered customers in EC", 0.0M);
				InsertDefaultItem(5, "Lower Rate", 5.0M);
				InsertDefaultItem(7, "Zero rated purchases of goods from suppliers in EC", 0.0M);
				InsertDefaultItem(8, "Standard rated purchases of goods from suppliers", 0.0M);
				InsertDefaultItem(20, "Reverse Charges", 0.0M);
				// Domestic reverse charge codes 21 and 26 carry a TaxRate of 0 with DRC set, and
				// the rate, 20 or 5, is held in DRCRate instead.
				InsertDefaultItem(21, "Domestic Reverse Charge @ 20%", 0.0M,true, 20);
				InsertDefaultItem(26, "Domestic Reverse Charge @ 5%", 0.0M, true, 5);
			}
			catch (GarroraKeyViolation)
			{
				// Already done, no need to do it again
			}
			
		}

		#endregion

	}

}
