#pragma warning disable CS1591
#pragma warning disable CS1573
#pragma warning disable CS1570

//————————————
//    using libraries:
using System;
using System.Collections.Generic;
using Garrora.Interfaces;
using Garrora.Attributes;
using System.Collections;
using System.Linq;
//————————————
namespace Garrora.Data
{
	/// <summary>
	///  This class encapsulates the details of a ProductLocationQuantity so that the object can be saved to the database.
	/// </summary>
	public class TProductLocationQuantity : TBase, Garrora.Interfaces.ISupportsPropertyChangeNotificationsV2, Garrora.Interfaces.IHasPCNCalculatedFields
	{

        /// <summary>
 	    /// Controls the name of the database table and friendly name to use in the user interface as well.
	    /// </summary>
	    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TProductLocationQuantity)].DatabaseTable;


        /// <summary>
        /// Name of the database table and friendly name to use in the user interface as well.
        /// </summary>
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TProductLocationQuantity)].FriendlyName;
		
        /// <summary>
        /// Abstract method that returns the Friendly name of the Object type. This is used in the Auto-Delete process to create a list
        /// of items to be deleted.
        /// </summary>
        /// <returns>Friendly name of the object</returns>
        protected override string GetObjectFriendlyName
		{
			get{
				return FriendlyName;
			}
		}
		/// <summary>
        /// Abstract method that returns the database table name for this object. This is used to calculate historical
        /// records in an Undelete/Revert scenario:  this gets called by the undelete method and provides us with the table name
        /// to where the archived data could be mored.
        /// </summary>
        /// <returns>The database name of the object</returns>
        protected override string GetDatabaseTableName
		{
			get{
				return DatabaseTableName;
			}
		}
	   
		
        /// <summary>
        /// Main constructor for this objects.  The ItemID is -1 by default meaning
        /// this is a draft object.  IF the optional ItemID parameter if passed in the initial object reference is for the 
        /// System ItemID primary key and by default takes the record in that state (opt is eReadOptions.Latest) (i.e. Archived/Deleted records are not read in) 
        /// any additional parameter is ignored. 
        /// </summary>
        public TProductLocationQuantity():this(-1, TBase.eReadOptions.Any_USE_WITH_CARE){}
		/// <summary>
		/// Unlike the other types, the parameterless constructor here uses Any_USE_WITH_CARE as its
		/// read option instead of none.
		/// </summary>
		public TProductLocationQuantity(int ItemID, TBase.eReadOptions opt):base(ItemID, opt)
        {
            // we can also alter properties before we start either reeading in or creating a new draft. Eg: don't keep a history file attached to this object - this means that 
            _keepHistory = false; //tell the history feature - normally set within the base class - not to keep any history of this object
            
            // History is turned off before the read, so a loaded record starts without history
            // tracking.
            if (ItemID > 0) ReadDatabase();  //either read it in from the database
        }





		/// <summary>
		/// This is a int
        /// It is accessed as int in code
		/// </summary>
        ///
        [PCNProperty(typeof(int), "Product", "ProductID", DropDownSpec = "PRODUCT_SELECT_BUTTON", IsTriggerProperty = false)]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TProduct), ValueLookUpPropertyName = "Description")]
        public int ProductID
        {
            get
            {
                return _ProductID;
            }
            set
            {
                // The setter only updates the stored ID; Product is not reset here, so a cached
                // Product stays as it was until Product_CACHED is cleared.
                if (this.propertyChangeChecks(this, _ProductID, value, "ProductID"))
                {
                    _ProductID = value;
                    afterPropertyChangedCMN("ProductID");

                }
            }
        }




		/// <summary>
		/// This is a int
        /// It is accessed as int in code
		/// </summary>
        ///
        [PCNProperty(typeof(int), "Product Location", "ProductLocationID", DropDownSpec = "PRODUCT_LOCATION_SELECT_BUTTON", IsTriggerProperty = false)]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TProductLocation), ValueLookUpPropertyName = "Description")]
        public int ProductLocationID
        {
            get
            {
                return _ProductLocationID;
            }
            set
            {
                // Same as ProductID: ProductLocation keeps any cached object after this ID
                // changes.
                if (this.propertyChangeChecks(this, _ProductLocationID, value, "ProductLocationID"))
                {
                    _ProductLocationID = value;
                    afterPropertyChangedCMN("ProductLocationID");

                }
            }
        }




		/// <summary>
		/// This is a decimal
        /// It is accessed as decimal in code
		/// </summary>
        ///
        [ObjectTree("Availible Quantity", "",
                     ObjectTreeAttribute.ePurpose.Office365Event
                   | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
                   | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2
        )]
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.None, "Availible Quantity", "AvailableQuantity")]
        public decimal AvailableQuantity
        {
            get
            {
                return _AvailableQuantity;
            }
            set
            {
                if (this.propertyChangeChecks(this, _AvailableQuantity, value, "AvailableQuantity"))
                {
                    _AvailableQuantity = value;
                    afterPropertyChangedCMN("AvailableQuantity");

                }
            }
        }




		/// <summary>
		/// This is a decimal
        /// It is accessed as decimal in code
		/// </summary>
        ///
        [ObjectTree("Physical Quantity", "",
                     ObjectTreeAttribute.ePurpose.Office365Event
                   | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
                   | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2
        )]
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.None, "Physical Quantity", "PhysicalQuantity")]
        public decimal PhysicalQuantity
        {
            get
            {
                return _PhysicalQuantity;
            }
            set
            {
                if (this.propertyChangeChecks(this, _PhysicalQuantity, value, "PhysicalQuantity"))
                {
                    _PhysicalQuantity = value;
                    afterPropertyChangedCMN("PhysicalQuantity");

                }
            }
        }




		/// <summary>
		/// This is a decimal
        /// It is accessed as decimal in code
		/// </summary>
        ///
        [ObjectTree("Dispatched Quantity", "",
                     ObjectTreeAttribute.ePurpose.Office365Event
                   | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
                   | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2
        )]
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.None, "Dispatched Quantity", "DispatchedQuantity")]
        public decimal DispatchedQuantity
        {
            get
            {
                return _DispatchedQuantity;
            }
            set
            {
                if (this.propertyChangeChecks(this, _DispatchedQuantity, value, "DispatchedQuantity"))
                {
                    _DispatchedQuantity = value;
                    afterPropertyChangedCMN("DispatchedQuantity");

                }
            }
        }



        private int _ProductID;
        private int _ProductLocationID;
        private decimal _AvailableQuantity;
        private decimal _PhysicalQuantity;
        private decimal _DispatchedQuantity;

        /// <summary>
        /// Data object relationship member
        /// The associated referenced TProduct object
        /// </summary>

        [PCNProperty(typeof(TProduct), "Product", "Product")]
        [ObjectTree("Product", "",
                     ObjectTreeAttribute.ePurpose.Office365Event
                   | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
                   | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2
        )]
        public TProduct Product
        {
            get
            {
                // The product is read from the database once per instance, on first access, then
                // reused while Product_CACHED stays true.
                if (!Product_CACHED)
                {
                    // The lookup uses Any_USE_WITH_CARE, so the base class does not limit it to
                    // the latest live record.
                    _Product = new TProduct(ProductID, TBase.eReadOptions.Any_USE_WITH_CARE); //Reads the owner object from the database using the owner items ID
                    Product_CACHED = true;
                }
                return _Product;
            }
        }
        /// <summary>
        /// private reference to the object handle
        /// </summary>
        private TProduct _Product;
        /// <summary>
        /// Cache condidtion flag.
        /// </summary>
        [GarroraCacheFlag]
        public bool Product_CACHED = false;

        /// <summary>
        /// Data object relationship member
        /// The associated referenced TProductLocation object
        /// </summary>

        [ObjectTree("Product Location", "",
                     ObjectTreeAttribute.ePurpose.Office365Event
                   | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
                   | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2
        )]
        public TProductLocation ProductLocation
        {
            get
            {
                // Loaded once, like Product. Clearing ProductLocation_CACHED forces a fresh read
                // on the next access.
                if (!ProductLocation_CACHED)
                {
                    _ProductLocation = new TProductLocation(ProductLocationID, TBase.eReadOptions.Any_USE_WITH_CARE); //Reads the owner object from the database using the owner items ID
                    ProductLocation_CACHED = true;
                }
                return _ProductLocation;
            }
        }
        /// <summary>
        /// private reference to the object handle
        /// </summary>
        private TProductLocation _ProductLocation;
        /// <summary>
        /// Cache condidtion flag.
        /// </summary>
        [GarroraCacheFlag]
        public bool ProductLocation_CACHED = false;

        /// <summary>
        /// Choose the first that was created
        /// </summary>
        public TProductLocationLink ProductLocationLink
        {
            get
            {
                if (!ProductLocationLink_CACHED)
                {
                    // Passes both IDs plus this object. When there are several links, the first
                    // one returned is used.
                    List<TProductLocationLink> links = Garrora.Data.TProductLocationLink.GetListForLocationAndProduct(ProductLocationID, ProductID, this);
                    // A null or empty result leaves the link null. The flag is still set below, so
                    // an absent link is not looked up again.
                    if (links?.Count > 0)
                    {
                        _ProductLocationLink = links.First();
                    }
                    ProductLocationLink_CACHED = true;
                }
                return _ProductLocationLink;
            }
        }

        private TProductLocationLink _ProductLocationLink;
        /// <summary>
        /// Cache condidtion flag.
        /// </summary>
        [GarroraCacheFlag]
        public bool ProductLocationLink_CACHED = false;

        [PCNCalculatedProperty(typeof(bool), GarroraReportOptions.eDisplayFormat.None, "Availibe Qty Is Below Reorder Level", "AvailibleQtyIsBelowReOrderLevel", DropDownSpec = "FORCE_TRUE_BOOLEAN_FORCE", ForcedPreloadedValue = false)]
        public bool AvailibleQtyIsBelowReOrderLevel
        {
            get
            {
                // Compares against ReOrderLevel, which is 0 when no link exists. Example:
                // available 5 and level 10 gives true; with no link it is true only if the
                // available quantity is negative.
                return AvailableQuantity < ReOrderLevel;
            }
        }

        [ObjectTree("ReOrderLevel", "",
                     ObjectTreeAttribute.ePurpose.Office365Event
                   | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
                   | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2
        )]
        public decimal ReOrderLevel
        {
            get
            {
                // Falls back to 0 when there is no product-location link.
                return ProductLocationLink?.ReOrderLevel ?? 0;
            }
        }

        [ObjectTree("ReOrderQty", "",
                     ObjectTreeAttribute.ePurpose.Office365Event
                   | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
                   | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2
        )]
        public decimal ReOrderQty
        {
            get
            {
                // Falls back to 0 when there is no link, the same as ReOrderLevel.
                return ProductLocationLink?.ReOrderQty ?? 0;
            }
        }

        /// <summary>
        /// Returns the list of location quantities held for the given product.
        /// </summary>
        /// <param name="productID">The productID of the product to use to read the product quantity for</param>
        /// <returns>List of objects</returns>
        public static List<TProductLocationQuantity> GetList(int productID)
        {
            // productID goes through Sql.Format as {1}; {!dad} is that formatter's own token.
            return GetList<TProductLocationQuantity>(Sql.Format("Select * From {0} Where ProductID = {1} {!dad}", DatabaseTableName, productID));
        }




		/// <summary>
		/// The delete option that would be taken if the final object was left not saved after being created as a draft.
		/// Apart from Auto, none of the other options will actually do anything apart from inform 
		/// the UI layer on what to recommend the user do when this situation has been detected.
		/// </summary>
		/// <returns>Delete method that is allowed</returns>
		protected override TBase.eDeleteMethod DeleteMethod()
		{
			return TBase.eDeleteMethod.Archive;
		}	
		
	
		/// <summary>
		/// Method used to read in all the data for this object. Allows us to do History alsongside.
		/// </summary>
		/// <param name="dr">Reference to the hot database connection</param>
		protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
		{
			try
			{
				
                // Each column goes through AssignValue, converted to the type of the field it
                // fills.
                this._ProductID = AssignValue(this._ProductID, dr["ProductID"]);
                this._ProductLocationID = AssignValue(this._ProductLocationID, dr["ProductLocationID"]);
                this._AvailableQuantity = AssignValue(this._AvailableQuantity, dr["AvailableQuantity"]);
                this._PhysicalQuantity = AssignValue(this._PhysicalQuantity, dr["PhysicalQuantity"]);
                this._DispatchedQuantity = AssignValue(this._DispatchedQuantity, dr["DispatchedQuantity"]);


			}
			catch(System.IndexOutOfRangeException exp)
			{
				// Fields read before the missing column keep their new values; later fields keep
				// what they held before.
				MissingColumnError(DatabaseTableName, exp.Message);
			}
		}
	   
		    
		  /// <summary>
        /// Method to provide the update for this object - called by methods in the base class. This method
        /// actually does the update for this object. The object is behind the process in an Encapsulated state and shold be treated as if
        /// it were a draft object.
        /// </summary>
        /// <param name="isDraft">Specifies whether to create draft objects</param>
        /// <param name="previousID">the archive ID of the previous version relative to the current head ItemID</param>
        protected override void UpdateSpecific(bool isDraft, Int32 previousID)
        {

            ArrayList values = new ArrayList();
            int VN = VersionNumber; // Prepare to nullyfy the version number if this is written as a draft
            if ((SomethingChanged || isDraft))
            {

                values.Add(new TBase.columnInfo("ProductID", ProductID));
                values.Add(new TBase.columnInfo("ProductLocationID", ProductLocationID));
                values.Add(new TBase.columnInfo("AvailableQuantity", AvailableQuantity));
                values.Add(new TBase.columnInfo("PhysicalQuantity", PhysicalQuantity));
                // All five quantity and ID columns are written together whenever a write happens.
                values.Add(new TBase.columnInfo("DispatchedQuantity", DispatchedQuantity));

                ID = DoUpdate(values, ref VN, isDraft);
                VersionNumber = VN;
            }
        }
    // eof





    }
}
#pragma warning restore // restore all warnings
