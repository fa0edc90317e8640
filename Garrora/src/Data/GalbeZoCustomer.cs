/*
 * Holds one stored licence activation record: LoadDataSpecific fills its backing fields from a
 * reader row, and UpdateSpecific decodes ProductCode into the read-only RO_ fields before writing
 * every column through DoUpdate. Writable properties store a value only when propertyChangeChecks
 * allows it, then report the change by setter name. Derived members such as Application, Status,
 * the cover texts and AllowUpdates are worked out again on each read, while the contracts, the
 * price list and the linked Remote and Jobs records load lazily behind cache flags. Static helpers
 * format SQL against DatabaseTableName and build object lists through one private loader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Common;

using Garrora.Components;
using Garrora.Printing;
using Garrora.Attributes;
using Core;
using Core.Licensing;
using Core.Exceptions;

namespace Garrora.Data
{          
    /// <summary>
    /// Gets its persistence from TBase: the constructor passes the ID and read option to the base,
    /// and the overrides supply the table name, the friendly name, the delete method, the columns
    /// to write and the columns to read.
    /// </summary>
    public class GalbeZoCustomer : TBase
    {
        #region Database class properties
		/// <summary>
		/// Looked up once from the metadata entry keyed by this type, when the class is first used,
		/// and shared by every instance; each static query below puts it into its SQL as the {0}
		/// argument of Sql.Format.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof (GalbeZoCustomer)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof (GalbeZoCustomer)].FriendlyName;
		/// <summary>
		/// The base class reads these overrides rather than the statics, so instance code and the
		/// static queries work on the same table and name.
		/// </summary>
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
        private int _LinkedDBCustomerID;
        private int _SupersededByID;
        /// <summary>
        /// Setters in this class share one pattern: propertyChangeChecks decides whether the new
        /// value is stored, and afterPropertyChanged receives GetCurrentMethod().Name, which inside
        /// a setter is the accessor name, here "set_SupersededByID". A non-zero value marks this
        /// record as replaced by the record with that ID; Status then adds "Superseded",
        /// GetGarroraCustomersIDs follows the chain, and UpdateSpecific clears the link if that
        /// record cannot be read or has a different CompanyName.
        /// </summary>
        public int SupersededByID
        {
            set
            {
                if (propertyChangeChecks(this, _SupersededByID, value))
                {
                    _SupersededByID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _SupersededByID;
            }
        }

        /// <summary>
        /// Direct link to an old-style Remote record. RemoteGarroraCustomer uses it only when the
        /// grouping lookup finds nothing, and RemoteProductCode and RemoteProductCodeSentToClient
        /// return empty or false while it is 0, before any lookup. GetListByRemoteID finds the
        /// records that point at a given ID through this column.
        /// </summary>
        private int _RemoteLicenceID;
        /// <summary>
        /// Add Link to Remote Licence. 
        /// </summary>
        public int RemoteLicenceID
        {
            set
            {
                if (propertyChangeChecks(this, _RemoteLicenceID, value))
                {
                    _RemoteLicenceID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _RemoteLicenceID;
            }
        }

        /// <summary>
        /// Direct link to a Jobs record, used the same way as _RemoteLicenceID: JobsGarroraCustomer
        /// falls back to it when the grouping has no Jobs activation that is not superseded, and
        /// the Jobs product-code members return empty or false while it is 0.
        /// GetListByGarroraJobsID queries this column.
        /// </summary>
        private int _GarroraJobsLicenceID;
        /// <summary>
        /// Add Link to Jobs garrora licence
        /// </summary>
        public int GarroraJobsLicenceID
        {
            set
            {
                if (propertyChangeChecks(this, _GarroraJobsLicenceID, value))
                {
                    _GarroraJobsLicenceID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _GarroraJobsLicenceID;
            }
        }

        /// <summary>
        /// Each of the four numbered slots holds one new-style Remote licence, mapped by flavour in
        /// hasNewRemote, getNewRemoteLicenceID, setNewRemoteLicenceID and GetListByRemote2016ID: 1
        /// is Remote2016_Sales, 2 is Remote2016_Engineer, 3 is Remote2016_Customer and 4 is
        /// Remote2016_ServiceManager. The mapping must stay the same in all four places, or a
        /// licence saved under one flavour is read back under another.
        /// </summary>
        private int _RemoteLicence1ID;
        public int RemoteLicence1ID
        {
            set
            {
                if (propertyChangeChecks(this, _RemoteLicence1ID, value))
                {
                    _RemoteLicence1ID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _RemoteLicence1ID;
            }
        }

        private int _RemoteLicence2ID;
        public int RemoteLicence2ID
        {
            set
            {
                if (propertyChangeChecks(this, _RemoteLicence2ID, value))
                {
                    _RemoteLicence2ID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _RemoteLicence2ID;
            }
        }

        private int _RemoteLicence3ID;
        public int RemoteLicence3ID
        {
            set
            {
                if (propertyChangeChecks(this, _RemoteLicence3ID, value))
                {
                    _RemoteLicence3ID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _RemoteLicence3ID;
            }
        }

        private int _RemoteLicence4ID;
        public int RemoteLicence4ID
        {
            set
            {
                if (propertyChangeChecks(this, _RemoteLicence4ID, value))
                {
                    _RemoteLicence4ID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _RemoteLicence4ID;
            }
        }

        /// <summary>
        /// Groups related activation records. When it is above 0, RemoteGarroraCustomer and
        /// JobsGarroraCustomer look for the newest record of the wanted flavours in this grouping
        /// that is not superseded, before they use the direct links, and
        /// GetListByGarroraCustomerIDGrounping lists the members that are not superseded.
        /// </summary>
        private int _GarroraCustomerIDGrouping;
        public int GarroraCustomerIDGrouping
        {
            set
            {
                if (propertyChangeChecks(this, _GarroraCustomerIDGrouping, value))
                {
                    _GarroraCustomerIDGrouping = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _GarroraCustomerIDGrouping;
            }
        }

        /// <summary>
        /// Service, Service Lite, Remote, Jobs, Certification, etc
        /// </summary>
        public string Application
        {
            // The label comes from RO_Product_Minor, not from ApplicationMinor. RO_Product_Minor
            // falls back to Lite when RO_Product cannot be parsed, so a record with an empty or
            // unrecognised RO_Product shows "Garrora Service (Lite)" rather than "Unknown". The
            // unknown and default branches are reached only for the unknown member or for values
            // outside the listed cases.
            get
            {
                string str = "";
                switch (RO_Product_Minor)
                {
                    case eMinorFlavour.unknown: str = "Unknown"; break;
                    case eMinorFlavour.Lite: str = "Garrora Service (Lite)"; break;
                    case eMinorFlavour.Service: str = "Garrora Service"; break;
                    case eMinorFlavour.Service_Enterprise: str = "Garrora Service (Enterprise)"; break;
                    case eMinorFlavour.Remote_Desktop: str = "Old Remote (Desktop)"; break;
                    case eMinorFlavour.Remote_Mobile: str = "Old Remote (Mobile)"; break;
                    case eMinorFlavour.Remote_Smartphone: str = "Old Remote (Smartphone)"; break;
                    case eMinorFlavour.Garrora_Jobs: str = "Garrora Jobs"; break;
                    case eMinorFlavour.Remote2016_Desktop: str = "Unkown - Redundent Version"; break;
                    case eMinorFlavour.Remote2016_Sales: str = "Garrora Remote - Sales"; break;
                    case eMinorFlavour.Remote2016_Engineer: str = "Garrora Remote - Engineer"; break;
                    case eMinorFlavour.Remote2016_Customer: str = "Garrora Remote - Customer"; break;
                    case eMinorFlavour.Remote2016_ServiceManager: str = "Garrora Remote - Service Manager"; break;
                    case eMinorFlavour.Cert_Generic: str = "Certification - Generic Edition"; break;
                    case eMinorFlavour.Cert_Ellatra: str = "Certification - ELLATRA Edition"; break;
                    case eMinorFlavour.Cert_GarroraGas: str = "Certification - Garrora Gas Edition"; break;
                    default: str = "Unknown"; break;
                }
                return str;
            }
        }

        private string _CompanyName;
        [DatabaseFieldName("CompanyName")]
        public string CompanyName
        {
            set
            {
                if (propertyChangeChecks(this, _CompanyName, value))
                {
                    _CompanyName = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _CompanyName;
            }
        }

        private string _Contact;
        [DatabaseFieldName("Contact")]
        public string Contact
        {
            set
            {
                if (propertyChangeChecks(this, _Contact, value))
                {
                    _Contact = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _Contact;
            }
        }

        private string _Email;
        [DatabaseFieldName("Email")]
        public string Email
        {
            set
            {
                if (propertyChangeChecks(this, _Email, value))
                {
                    _Email = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _Email;
            }
        }

        private string _Telephone;
        [DatabaseFieldName("Telephone")]
        public string Telephone
        {
            set
            {
                if (propertyChangeChecks(this, _Telephone, value))
                {
                    _Telephone = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _Telephone;
            }
        }

        private string _BatchCode;
        [DatabaseFieldName("BatchCode")]
        public string BatchCode
        {
            set
            {
                if (propertyChangeChecks(this, _BatchCode, value))
                {
                    _BatchCode = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _BatchCode;
            }
        }

        private string _ProductCode;
        /// <summary>
        /// Holds the licence code. It carries no DatabaseFieldName attribute but is written and
        /// read as the ProductCode column. UpdateSpecific decodes it into the RO_ fields, and
        /// Activation and Status decode it again on each read. GetID, Find and GetListByProductCode
        /// search on it with its quotes escaped.
        /// </summary>
        public string ProductCode
        {
            set
            {
                if (propertyChangeChecks(this, _ProductCode, value))
                {
                    _ProductCode = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _ProductCode;
            }
        }

        /// <summary>
        /// Shown against RO_Licences in Status for old Remote desktop records; for example, 3 in
        /// use with RO_Licences of 5 adds " (3 of 5 in use)".
        /// </summary>
        private int _LicencesInUse;
        public int LicencesInUse
        {
            set
            {
                if (propertyChangeChecks(this, _LicencesInUse, value))
                {
                    _LicencesInUse = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _LicencesInUse;
            }
        }

        /// <summary>
        /// Read from the linked Remote and Jobs records by RemoteProductCodeSentToClient and
        /// GarroraJobsProductCodeSentToClient.
        /// </summary>
        private bool _KeySent;
        public bool KeySent
        {
            set
            {
                if (propertyChangeChecks(this, _KeySent, value))
                {
                    _KeySent = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _KeySent;
            }
        }

        /// <summary>
        /// The flag starts false and is set once the price list has been built. It is private,
        /// unlike Contracts_CACHED and RemoteGarroraCustomer_CACHED, so outside code cannot make
        /// the price list load again.
        /// </summary>
        [GarroraCacheFlag]
        private bool GarroraCustomerBasePrice_CACHE = false;
        private GalbeZoCustomerPriceList _GarroraCustomerBasePrice;
        public GalbeZoCustomerPriceList GarroraCustomerBasePrice
        {
            // The price list is built only when the record is linked to a customer and both
            // flavours are known. Otherwise this returns null and leaves the flag false, so a
            // later read made after those values are set does build it. Once built, the list is
            // kept even if CustomerID_INCLIK4_DB or the flavours change, and UpdateSpecific saves
            // it only if it has been built and has changes.
            get
            {
                if (this.GarroraCustomerBasePrice_CACHE == false)
                {
                    if (CustomerID_INCLIK4_DB > 0 && (int)ApplicationMajor != (int)eMajorFlavour.Unknown && ApplicationMinor != eMinorFlavour.unknown)
                    {
                        _GarroraCustomerBasePrice = new GalbeZoCustomerPriceList(CustomerID_INCLIK4_DB,
                            ApplicationMajor, ApplicationMinor);
                        this.GarroraCustomerBasePrice_CACHE = true;
                    }
                }
                return _GarroraCustomerBasePrice;
            }
        }

        public decimal BasePrice
        {
            // With no price list, that is an unlinked record or unknown flavours, the value is
            // dropped without error and the getter keeps returning 0. A stored value reaches the
            // database only through the price list save at the end of UpdateSpecific.
            set
            {
                if (GarroraCustomerBasePrice != null)
                {
                    GarroraCustomerBasePrice.BasePrice = value;
                }
            }
            get
            {
                if (GarroraCustomerBasePrice != null)
                {
                    return GarroraCustomerBasePrice.BasePrice;
                }
                else
                {
                    return Decimal.Zero;
                }
            }
        }

        public decimal Total
        {
            // Computed by GarroraCustomerPriceList.CalculateTotal from the base and secondary
            // prices, both flavours and RO_Licences, which is the licence count decoded from
            // ProductCode at the last save. Without a price list the total is 0.
            get
            {
                if (GarroraCustomerBasePrice != null)
                {
                    return GarroraCustomerPriceList.CalculateTotal(GarroraCustomerBasePrice.BasePrice,
                        GarroraCustomerBasePrice.SecondaryBasePrice, ApplicationMajor, ApplicationMinor, RO_Licences);
                }
                else
                {
                    return Decimal.Zero;
                }
            }
        }

        /// <summary>
        /// The caller's grouping ID, not this record's GarroraCustomerIDGrouping, picks the path.
        /// Above 0, the answer comes from the database: true if that grouping holds a Remote2016
        /// record of this flavour that is not superseded. At 0 or below, it comes from this
        /// record's slot; for example hasNewRemote(0, Remote2016_Engineer) with RemoteLicence2ID 57
        /// is true. A flavour outside the four Remote2016 kinds throws GarroraDeveloperException on
        /// either path.
        /// </summary>
        public bool hasNewRemote(int garroraCustomerGroupingID, eMinorFlavour thisRemoteFlavour)
        {
            bool toReturn = false;
            if (garroraCustomerGroupingID > 0)
            {
                if (thisRemoteFlavour == eMinorFlavour.Remote2016_Engineer || thisRemoteFlavour == eMinorFlavour.Remote2016_Customer
                    || thisRemoteFlavour == eMinorFlavour.Remote2016_Sales || thisRemoteFlavour == eMinorFlavour.Remote2016_ServiceManager)
                { toReturn = (GetID(garroraCustomerGroupingID, eMajorFlavour.Remote2016, thisRemoteFlavour) > 0); }
                else { throw new GarroraDeveloperException(String.Format("{0} is not a valid New Remote flavour", thisRemoteFlavour)); }
            }
            else
            {
                switch (thisRemoteFlavour)
                {
                    case eMinorFlavour.Remote2016_Sales: toReturn = this.RemoteLicence1ID > 0; break;
                    case eMinorFlavour.Remote2016_Engineer: toReturn = this.RemoteLicence2ID > 0; break;
                    case eMinorFlavour.Remote2016_Customer: toReturn = this.RemoteLicence3ID > 0; break;
                    case eMinorFlavour.Remote2016_ServiceManager: toReturn = this.RemoteLicence4ID > 0; break;
                    default: throw new GarroraDeveloperException(String.Format("{0} is not a valid New Remote flavour", thisRemoteFlavour));
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Takes the same two paths as hasNewRemote but returns the ID itself. On the grouping path
        /// GetID gives the newest match by DateAdded, or 0 when there is none; on the slot path the
        /// stored slot value comes back as it is.
        /// </summary>
        public int getNewRemoteLicenceID(int garroraCustomerGroupingID, eMinorFlavour thisRemoteFlavour)
        {
            int toReturn = 0;
            if (garroraCustomerGroupingID > 0)
            {
                if (thisRemoteFlavour == eMinorFlavour.Remote2016_Engineer || thisRemoteFlavour == eMinorFlavour.Remote2016_Customer
                    || thisRemoteFlavour == eMinorFlavour.Remote2016_Sales || thisRemoteFlavour == eMinorFlavour.Remote2016_ServiceManager)
                { toReturn = GetID(garroraCustomerGroupingID, eMajorFlavour.Remote2016, thisRemoteFlavour); }
                else { throw new GarroraDeveloperException(String.Format("{0} is not a valid New Remote flavour", thisRemoteFlavour)); }
            }
            else
            {
                switch (thisRemoteFlavour)
                {
                    case eMinorFlavour.Remote2016_Sales: toReturn = RemoteLicence1ID; break;
                    case eMinorFlavour.Remote2016_Engineer: toReturn = RemoteLicence2ID; break;
                    case eMinorFlavour.Remote2016_Customer: toReturn = RemoteLicence3ID; break;
                    case eMinorFlavour.Remote2016_ServiceManager: toReturn = RemoteLicence4ID; break;
                    default: throw new GarroraDeveloperException(String.Format("{0} is not a valid New Remote flavour", thisRemoteFlavour));
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Only the slot fields change, through their setters, so the new ID is written at the next
        /// UpdateSpecific. The grouping paths of hasNewRemote and getNewRemoteLicenceID do not read
        /// these slots.
        /// </summary>
        public void setNewRemoteLicenceID(eMinorFlavour thisRemoteFlavour, int id)
        {
            switch (thisRemoteFlavour)
            {
                case eMinorFlavour.Remote2016_Sales: RemoteLicence1ID = id; break;
                case eMinorFlavour.Remote2016_Engineer: RemoteLicence2ID = id; break;
                case eMinorFlavour.Remote2016_Customer: RemoteLicence3ID = id; break;
                case eMinorFlavour.Remote2016_ServiceManager: RemoteLicence4ID = id; break;
                default: throw new GarroraDeveloperException(String.Format("{0} is not a valid New Remote flavour", thisRemoteFlavour));
            }
        }

        /// <summary>
        /// Starts true, so a new unlinked record allows updates until it is set otherwise.
        /// </summary>
        private bool _AllowUpdates = true;
        public bool AllowUpdates
        {
            // The value is stored only while CustomerID_INCLIK4_DB is exactly 0; with any other ID
            // the assignment is dropped without error.
            set
            {
                if (this.CustomerID_INCLIK4_DB == 0)
                {
                    if (propertyChangeChecks(this, _AllowUpdates, value))
                    {
                        _AllowUpdates = value;
                        afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    }
                }
            }
            // Once the record is linked to a customer (CustomerID_INCLIK4_DB > 0), the stored flag
            // is ignored and updates follow Garrora cover. They are allowed only while the latest
            // cover end date is today or later. With no cover contract the value is false.
            get
            {
                if (this.CustomerID_INCLIK4_DB > 0)
                {
                    if (!GarroraCoverExpiryDate.HasValue
                        || GarroraCoverExpiryDate.Value.Date < DateTime.Today)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                // An unlinked record, or one with a negative ID, gets the stored flag.
                // UpdateSpecific writes whatever this getter returns, so saving a linked record
                // writes the cover-derived answer into the AllowUpdates column.
                return _AllowUpdates;
            }
        }

        private bool _InvoicePaid;
        public bool InvoicePaid
        {
            set
            {
                if (propertyChangeChecks(this, _InvoicePaid, value))
                {
                    _InvoicePaid = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _InvoicePaid;
            }
        }

        private bool _Activated;
        public bool Activated
        {
            set
            {
                if (propertyChangeChecks(this, _Activated, value))
                {
                    _Activated = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _Activated;
            }
        }

        private int _TimesActivated;
        public int TimesActivated
        {
            set
            {
                if (propertyChangeChecks(this, _TimesActivated, value))
                {
                    _TimesActivated = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _TimesActivated;
            }
        }

        private int _TimesSeen;
        public int TimesSeen
        {
            set
            {
                if (propertyChangeChecks(this, _TimesSeen, value))
                {
                    _TimesSeen = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _TimesSeen;
            }
        }

        private bool _AllowBackups;
        public bool AllowBackups
        {
            set
            {
                if (propertyChangeChecks(this, _AllowBackups, value))
                {
                    _AllowBackups = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _AllowBackups;
            }
        }

        /// <summary>
        /// Both flavours are written as enum names by UpdateSpecific and parsed back ignoring case
        /// in LoadDataSpecific, falling back to Unknown or unknown. GetID and the demo Find match
        /// on these stored names, and GarroraCustomerBasePrice is built only when neither flavour
        /// is unknown.
        /// </summary>
        private Core.eMajorFlavour _ApplicationMajor;
        public Core.eMajorFlavour ApplicationMajor
        {
            set
            {
                if (propertyChangeChecks(this, _ApplicationMajor, value))
                {
                    _ApplicationMajor = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _ApplicationMajor;
            }
        }

        private Core.eMinorFlavour _ApplicationMinor;
        public Core.eMinorFlavour ApplicationMinor
        {
            set
            {
                if (propertyChangeChecks(this, _ApplicationMinor, value))
                {
                    _ApplicationMinor = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _ApplicationMinor;
            }
        }

        private string _ApplicationVersion;
        [DatabaseFieldName("ApplicationVersion")]
        public string ApplicationVersion
        {
            set
            {
                if (propertyChangeChecks(this, _ApplicationVersion, value))
                {
                    _ApplicationVersion = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _ApplicationVersion;
            }
        }

        private string _CoreVersion;
        [DatabaseFieldName("CoreVersion")]
        public string CoreVersion
        {
            set
            {
                if (propertyChangeChecks(this, _CoreVersion, value))
                {
                    _CoreVersion = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _CoreVersion;
            }
        }

        private DateTime? _LastBackup;
        public DateTime? LastBackup
        {
            set
            {
                if (propertyChangeChecks(this, _LastBackup, value))
                {
                    _LastBackup = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _LastBackup;
            }
        }

        private DateTime? _NextBackup;
        public DateTime? NextBackup
        {
            set
            {
                if (propertyChangeChecks(this, _NextBackup, value))
                {
                    _NextBackup = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _NextBackup;
            }
        }

        private bool _BackupASAP;
        public bool BackupASAP
        {
            set
            {
                if (propertyChangeChecks(this, _BackupASAP, value))
                {
                    _BackupASAP = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _BackupASAP;
            }
        }

        private int _NumberOfBackups;
        public int NumberOfBackups
        {
            set
            {
                if (propertyChangeChecks(this, _NumberOfBackups, value))
                {
                    _NumberOfBackups = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _NumberOfBackups;
            }
        }

        private string _MachineName;
        [DatabaseFieldName("MachineName")]
        public string MachineName
        {
            set
            {
                if (propertyChangeChecks(this, _MachineName, value))
                {
                    _MachineName = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _MachineName;
            }
        }

        private string _IP;
        [DatabaseFieldName("IP")]
        public string IP
        {
            set
            {
                if (propertyChangeChecks(this, _IP, value))
                {
                    _IP = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            get
            {
                return _IP;
            }
        }

        /// <summary>
        /// The RO_ fields have no setters. They change only in LoadDataSpecific and in
        /// UpdateSpecific, which refreshes them from ProductCode when that is not empty, so a newly
        /// assigned ProductCode leaves them stale until the record is saved.
        /// </summary>
        private bool _RO_Demo1;
        public bool RO_Demo1
        {
            get
            {
                return _RO_Demo1;
            }
        }

        private bool _RO_Demo2;
        public bool RO_Demo2
        {
            get
            {
                return _RO_Demo2;
            }
        }

        /// <summary>
        /// Not nullable. UpdateSpecific replaces it only when the decoded date is not
        /// DateTime.MinValue, so a code with no date keeps the stored date, and a new record keeps
        /// DateTime.MinValue.
        /// </summary>
        private DateTime _RO_ExpirationDate;
        public DateTime RO_ExpirationDate
        {
            get
            {
                return _RO_ExpirationDate;
            }
        }

        /// <summary>
        /// Holds the eMinorFlavour name that UpdateSpecific writes from the decoded code. Status
        /// and RO_GarroraJobsDemo compare it with enum names using case-sensitive string equality,
        /// while RO_Product_Minor parses it ignoring case, so "service" counts as Service only in
        /// RO_Product_Minor.
        /// </summary>
        private string _RO_Product;
        [DatabaseFieldName("RO_Product")]
        public string RO_Product
        {
            get
            {
                return _RO_Product;
            }
        }

        /// <summary>
        /// Licence count from the decoded code, shown in Status and passed to the price calculation
        /// in Total.
        /// </summary>
        private int _RO_Licences;
        public int RO_Licences
        {
            get
            {
                return _RO_Licences;
            }
        }

        /// <summary>
        /// UpdateSpecific replaces this only when the decoded minor version is above -1, so a
        /// decoded -1 keeps the previous value.
        /// </summary>
        private int _RO_MinorVersion;
        /// <summary>
        /// Version of RO_Product
        /// </summary>
        public int RO_MinorVersion
        {
            get
            {
                return _RO_MinorVersion;
            }
        }

        private bool _RO_PaidFor;
        /// <summary>
        /// Licence fee paid.
        /// </summary>
        public bool RO_PaidFor
        {
            get
            {
                return _RO_PaidFor;
            }
        }

        private string _RO_Features;
        /// <summary>
        /// The features data from the product code as a string of 1's and 0's.
        /// </summary>
        [DatabaseFieldName("RO_Features")]
        public string RO_Features
        {
            get
            {
                return _RO_Features;
            }
        }

        public string CoverText
        {
            get
            {
                // ELLATRA certification records take their cover from the ELLATRA contracts; every
                // other product, including the Lite fallback, takes it from the Garrora cover
                // contracts.
                if (RO_Product_Minor == eMinorFlavour.Cert_Ellatra)
                {
                    string toReturn = ELLATRACoverText;
                    // The suffix is added only when there is text, so with no contract this stays
                    // empty and does not become " (ELLATRA)".
                    if (!string.IsNullOrEmpty(toReturn)) { toReturn += " (ELLATRA)"; }
                    return toReturn;
                }
                else
                {
                    return GarroraCoverText;
                }
            }
        }

        public DateTime? CoverExpiryDate
        {
            // Makes the same product test as CoverText, so text and date come from the same
            // contracts: ELLATRA contracts for Cert_Ellatra records and the Garrora cover
            // contracts for the rest, including records whose RO_Product does not parse and so
            // read as Lite.
            get
            {
                if (RO_Product_Minor == eMinorFlavour.Cert_Ellatra)
                {
                    return ELLATRACoverExpiryDate;
                }
                else
                {
                    return GarroraCoverExpiryDate;
                }
            }
        }

        public string GarroraCoverText
        {
            // Only three statuses get their own text. OK and unknown fall through to the enum
            // name, so the result is "OK" or "unknown", and noContract gives an empty string.
            get
            {
                string statusMessage = GarroraCoverStatus.ToString();
                if (GarroraCoverStatus == eCoverStatus.expired)
                {
                    return "EXPIRED";
                }
                else if (GarroraCoverStatus == eCoverStatus.expires30days)
                {
                    return "Expires within 30 days";
                }
                else if (GarroraCoverStatus == eCoverStatus.noContract)
                {
                    return "";
                }
                else {
                    return statusMessage;
                }
            }
        }

        public string ELLATRACoverText
        {
            get
            {
                // Same mapping as GarroraCoverText, using the ELLATRA status.
                string statusMessage = ELLATRACoverStatus.ToString();
                if (ELLATRACoverStatus == eCoverStatus.expired)
                {
                    return "EXPIRED";
                }
                else if (ELLATRACoverStatus == eCoverStatus.expires30days)
                {
                    return "Expires within 30 days";
                }
                else if (ELLATRACoverStatus == eCoverStatus.noContract)
                {
                    return "";
                }
                else {
                    return statusMessage;
                }
            }
        }

        public eCoverStatus GarroraCertCoverStatus
        {
            get
            {
                // Same rules as GarroraCoverStatus, applied to the certification cover contracts.
                if (GarroraCertCoverContracts.Count == 0)
                {
                    return eCoverStatus.noContract;
                }
                else
                {
                    if (GarroraCertCoverExpiryDate.HasValue)
                    {
                        if (GarroraCertCoverExpiryDate.Value.Date < DateTime.Today)
                        {
                            return eCoverStatus.expired;
                        }
                        else if ((GarroraCertCoverExpiryDate.Value.Date - DateTime.Today).TotalDays <= 30)
                        {
                            return eCoverStatus.expires30days;
                        }
                        else
                        {
                            return eCoverStatus.OK;
                        }
                    }
                    else
                    {
                        return eCoverStatus.unknown;
                    }
                }
            }
        }

        public eCoverStatus GarroraCoverStatus
        {
            get
            {
                // The status comes from the latest end date among the live cover contracts. With
                // no such contract the status is noContract, which GarroraCoverText turns into an
                // empty string.
                if (GarroraCoverContracts.Count == 0)
                {
                    return eCoverStatus.noContract;
                }
                else
                {
                    if (GarroraCoverExpiryDate.HasValue)
                    {
                        // Only the date parts are compared. An end date of yesterday is expired;
                        // today itself and 30 days from today give expires30days, since TotalDays
                        // is 0 and 30; 31 days from today is OK. The same limits hold in the
                        // certification and ELLATRA status properties.
                        if (GarroraCoverExpiryDate.Value.Date < DateTime.Today)
                        {
                            return eCoverStatus.expired;
                        }
                        else if ((GarroraCoverExpiryDate.Value.Date - DateTime.Today).TotalDays <= 30)
                        {
                            return eCoverStatus.expires30days;
                        }
                        else
                        {
                            return eCoverStatus.OK;
                        }
                    }
                    else
                    {
                        return eCoverStatus.unknown;
                    }
                }
            }
        }

        public eCoverStatus ELLATRACoverStatus
        {
            get
            {
                // Same rules as GarroraCoverStatus, applied to the ELLATRA cover contracts.
                if (ELLATRACoverContracts.Count == 0)
                {
                    return eCoverStatus.noContract;
                }
                else
                {
                    if (ELLATRACoverExpiryDate.HasValue)
                    {
                        if (ELLATRACoverExpiryDate.Value.Date < DateTime.Today)
                        {
                            return eCoverStatus.expired;
                        }
                        else if ((ELLATRACoverExpiryDate.Value.Date - DateTime.Today).TotalDays <= 30)
                        {
                            return eCoverStatus.expires30days;
                        }
                        else
                        {
                            return eCoverStatus.OK;
                        }
                    }
                    else
                    {
                        return eCoverStatus.unknown;
                    }
                }
            }
        }

        public DateTime? GarroraCoverExpiryDate
        {
            get
            {
                DateTime? toReturn;
                toReturn = null;
                // GarroraCoverContracts builds a new list from FindAll on every read. The sort
                // below therefore never reorders the cached Contracts list, and each call here
                // filters and sorts again.
                if (GarroraCoverContracts.Count > 0)
                {
                    // Sorts newest end date first, so index 0 holds the latest expiry. For end
                    // dates of 1 Mar, 1 Jun and 1 Jan, this returns 1 Jun. EndDate.Value cannot
                    // throw here, because GarroraCoverContracts keeps only contracts whose
                    // EndDate is not null.
                    GarroraCoverContracts.Sort(delegate (TContract a, TContract b)
                    {
                        return b.EndDate.Value.CompareTo(a.EndDate.Value);
                    });
                    toReturn = GarroraCoverContracts[0].EndDate;
                }
                return toReturn;
            }
        }

        public DateTime? GarroraCertCoverExpiryDate
        {
            get
            {
                DateTime? toReturn;
                toReturn = null;
                if (GarroraCertCoverContracts.Count > 0)
                {
                    // Same latest-end-date-first rule as GarroraCoverExpiryDate. The null-EndDate
                    // filter in GarroraCertCoverContracts is what makes .Value safe.
                    GarroraCertCoverContracts.Sort(delegate (TContract a, TContract b)
                    {
                        return b.EndDate.Value.CompareTo(a.EndDate.Value);
                    });
                    toReturn = GarroraCertCoverContracts[0].EndDate;
                }
                return toReturn;
            }
        }

        public DateTime? ELLATRACoverExpiryDate
        {
            get
            {
                DateTime? toReturn;
                toReturn = null;
                if (ELLATRACoverContracts.Count > 0)
                {
                    // Same latest-end-date-first rule. The null-EndDate filter in
                    // ELLATRACoverContracts is what makes .Value safe.
                    ELLATRACoverContracts.Sort(delegate (TContract a, TContract b)
                    {
                        return b.EndDate.Value.CompareTo(a.EndDate.Value);
                    });
                    toReturn = ELLATRACoverContracts[0].EndDate;
                }
                return toReturn;
            }
        }

        public List<TContract> GarroraCoverContracts
        {
            // Keeps contracts that are not suspended, have classification 576 and have an end
            // date, so a suspended contract or one without an end date never affects cover status,
            // expiry or AllowUpdates, however recent. The source is Contracts, so the list is
            // empty when Contracts was first loaded while CustomerID_INCLIK4_DB was 0.
            get
            {
                return Contracts.FindAll(o => o.SuspendContract == false && o.ContractTypeClassificationID == 576 && o.EndDate != null);
            }
        }

        public List<TContract> GarroraCertCoverContracts
        {
            get
            {
                // Same filter as GarroraCoverContracts, for the certification classification.
                // Keep the EndDate check for the sort in GarroraCertCoverExpiryDate.
                return Contracts.FindAll(o => o.SuspendContract == false && o.ContractTypeClassificationID == 1258 && o.EndDate != null);
            }
        }

        public List<TContract> ELLATRACoverContracts
        {
            get
            {
                // Same filter as GarroraCoverContracts, for the ELLATRA classification. Keep the
                // EndDate check for the sort in ELLATRACoverExpiryDate.
                return Contracts.FindAll(o => o.SuspendContract == false && o.ContractTypeClassificationID == 577 && o.EndDate != null);
            }
        }

        /// <summary>
        /// Public, so callers can set it back to false; the next read of Contracts then queries
        /// again with the current CustomerID_INCLIK4_DB. Until then the list from the first read is
        /// reused, even after the customer link changes.
        /// </summary>
        [GarroraCacheFlag]
        public bool Contracts_CACHED = false;
        private List<TContract> _Contracts = null;
        public List<TContract> Contracts
        {
            get
            {
                // Only an ID of exactly 0 skips the query; any other value, negative ones
                // included, goes to TContract.GetList. Either way the result is cached, an empty
                // list included.
                if (this.Contracts_CACHED == false)
                {
                    if (CustomerID_INCLIK4_DB == 0)
                    {
                        _Contracts = new List<TContract>();
                    }
                    else
                    {
                        _Contracts = TContract.GetList(CustomerID_INCLIK4_DB);
                    }
                    this.Contracts_CACHED = true;
                }
                return _Contracts;
            }
        }

        private int _CustomerID_INCLIK4_DB;
        /// <summary>
        /// Links this activation to a customer record. A value above 0 switches AllowUpdates to the
        /// cover rules and allows the price list and the customer name lookup, while the contract
        /// list is queried for any non-zero value. GetListForGarrora4ID searches on this column.
        /// </summary>
        public int CustomerID_INCLIK4_DB
        {
            get
            {
                return _CustomerID_INCLIK4_DB;
            }
            set
            {
                if (propertyChangeChecks(this, _CustomerID_INCLIK4_DB, value))
                {
                    _CustomerID_INCLIK4_DB = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string CustomerName_INCLIK4_DB
        {
            // Returns an empty string when there is no link. "not found!" is assigned before the
            // TCompany read so that a RecordNotFoundException from that read leaves it as the
            // result; any other exception from the read is not caught here.
            get
            {
                string str = "";
                try
                {
                    if (CustomerID_INCLIK4_DB > 0)
                    {
                        str = "not found!";
                        str = (new TCompany(CustomerID_INCLIK4_DB, eReadOptions.Archived)).DisplayName;
                    }
                }
                catch (RecordNotFoundException)
                {
                }
                return str;
            }
        }

        public bool RO_GarroraJobsDemo
        {
            get
            {
                // The features string holds one character per feature flag, and the Jobs demo flag
                // is the eighth one (index 7). For example, with "00000001" the record is a Jobs
                // demo only if RO_Product is Garrora_Jobs. A string shorter than 8 characters
                // counts as not a demo.
                if (_RO_Features.Length >= 8)
                {
                    if (_RO_Features.Substring(7, 1) == "1")
                    {
                        // The flag counts only on a Garrora Jobs product. On any other product
                        // the same bit means something else, so this returns false.
                        return (_RO_Product == eMinorFlavour.Garrora_Jobs.ToString());
                    }
                    else { return false; }
                }
                else { return false; }
            }
        }

        /// <summary>
        /// Builds a new Activation from CompanyName and ProductCode on each read, so it reflects
        /// the values current at that moment.
        /// </summary>
        public Activation Activation
        {
            get
            {
                return new Activation(this.CompanyName, this.ProductCode);
            }
        }

        /// <summary>
        /// One decoder shared by all instances, used in Status to decode ProductCode.
        /// </summary>
        static Activation activationDecoder = new Activation();
        public string Status
        {
            get
            {
                // The label is built in two stages. First, fragments are added for the product
                // named in RO_Product, then "Demo " for either demo flag and "Superseded " for a
                // non-zero SupersededByID; a superseded Service record, for example, gives
                // "Service. Superseded ". Then ProductCode is decoded, and a certification major
                // flavour replaces everything built so far.
                string str = "";

                if (_RO_Product == eMinorFlavour.Service.ToString())
                {
                    str += "Service. ";
                }
                if (_RO_Product == eMinorFlavour.Garrora_Jobs.ToString())
                {
                    str += "Garrora Jobs ";
                    if (RO_GarroraJobsDemo)
                    {
                        str += "(Demo)";
                    }
                }
                if (_RO_Product == eMinorFlavour.Remote_Desktop.ToString())
                {
                    str += "Remote ";
                    str += string.Format(" ({0} of {1} in use)", LicencesInUse, RO_Licences);
                }

                if (_RO_Product == eMinorFlavour.Remote2016_Sales.ToString())
                {
                    str += "NEW Remote (Sales)";
                }
                if (_RO_Product == eMinorFlavour.Remote2016_Engineer.ToString())
                {
                    str += "NEW Remote (Engineer)";
                }
                if (_RO_Product == eMinorFlavour.Remote2016_Customer.ToString())
                {
                    str += "NEW Remote (Customer)";
                }
                if (_RO_Product == eMinorFlavour.Remote2016_ServiceManager.ToString())
                {
                    str += "NEW Remote (Service Manager)";
                }

                if (_RO_Demo1 || _RO_Demo2)
                {
                    str += "Demo ";
                }
                if (_SupersededByID != 0)
                {
                    str += "Superseded ";
                }
                try
                {
                    Activation.ActivationInfo actInfo = activationDecoder.DecodeProductCode(this.ProductCode);
                    // The certification branches assign rather than append, so the first-stage
                    // fragments, "Superseded " included, are lost. For example, a
                    // Certificate_Remote code with minor Cert_Generic gives "Certification Remote
                    // - Generic". Other major flavours keep the first-stage label and still reach
                    // the switch below.
                    if (actInfo.MajorFlavour == eMajorFlavour.Certicate_Desktop)
                    {
                        str = "Certification Deskop - ";
                    }
                    else if (actInfo.MajorFlavour == eMajorFlavour.Certificate_Remote)
                    {
                        str = "Certification Remote - ";
                        if (actInfo.MinorFlavour == eMinorFlavour.Garrora_Jobs)
                        {
                            // A Garrora Jobs code under the Certificate_Remote major flavour is
                            // labelled as Jobs rather than as Certification Remote.
                            str = "Garrora Jobs ";
                            if (RO_GarroraJobsDemo)
                            {
                                str += "(Demo)";
                            }
                        }
                    }
                    // Adds the certification edition to whatever label is held at this point, for
                    // any major flavour; minor flavours other than the three certification ones
                    // add nothing.
                    switch (actInfo.MinorFlavour)
                    {
                        case eMinorFlavour.Cert_Generic: str += "Generic"; break;
                        case eMinorFlavour.Cert_Ellatra: str += "ELLATRA"; break;
                        case eMinorFlavour.Cert_GarroraGas: str += "GarroraGas"; break;
                        default: break;
                    }
                }
                catch (Core.Licensing.Exceptions.ActivationException ex)
                {
                    // The three listed decoder errors leave the first-stage label in place; any
                    // other ActivationException replaces the whole label with "Demo", and any
                    // other exception is ignored, keeping the label as it stands.
                    if (ex.Error != Activation.Errors.activationText
                        && ex.Error != Activation.Errors.productCode
                        && ex.Error != Activation.Errors.serialNumberNotFound) { str = "Demo"; }
                }
                catch
                { }
                return str;
            }
        }

        public string RemoteProductCode
        {
            get
            {
                // Without a direct remote link this returns empty, even if the grouping holds a
                // remote licence. RemoteGarroraCustomer would find that licence, but this check
                // comes first.
                if (_RemoteLicenceID == 0)
                {
                    return "";
                }
                else if (RemoteGarroraCustomer != null)
                {
                    return RemoteGarroraCustomer.ProductCode;
                }
                else
                {
                    return "";
                }
            }
        }

        public string GarroraJobsProductCode
        {
            // Same shape as RemoteProductCode, for the Jobs link: with GarroraJobsLicenceID 0 it
            // returns an empty string without a lookup, even when the grouping holds a Jobs
            // activation; otherwise it uses JobsGarroraCustomer, which tries the grouping first.
            get
            {
                if (_GarroraJobsLicenceID == 0)
                {
                    return "";
                }
                else if (this.JobsGarroraCustomer != null)
                {
                    return JobsGarroraCustomer.ProductCode;
                }
                else
                {
                    return "";
                }
            }
        }

        public bool GarroraJobsProductCodeSentToClient
        {
            // Makes the same checks as GarroraJobsProductCode and returns the KeySent flag of the
            // Jobs record found, or false.
            get
            {
                if (this._GarroraJobsLicenceID == 0)
                {
                    return false;
                }
                else if (this.JobsGarroraCustomer != null)
                {
                    return this.JobsGarroraCustomer.KeySent;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool RemoteProductCodeSentToClient
        {
            // Remote version of GarroraJobsProductCodeSentToClient, returning the KeySent flag of
            // the record found by RemoteGarroraCustomer.
            get
            {
                if (this._RemoteLicenceID == 0)
                {
                    return false;
                }
                else if (this.RemoteGarroraCustomer != null)
                {
                    return this.RemoteGarroraCustomer.KeySent;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Public, unlike the Jobs flag, so callers can clear it to make the next read look the
        /// link up again.
        /// </summary>
        [GarroraCacheFlag]
        public bool RemoteGarroraCustomer_CACHED = false;
        private GalbeZoCustomer _RemoteGarroraCustomer = null;
        public GalbeZoCustomer RemoteGarroraCustomer
        {
            get
            {
                // The result, null included, is cached until RemoteGarroraCustomer_CACHED is
                // reset. Links changed later are not seen until then.
                if (this.RemoteGarroraCustomer_CACHED == false)
                {
                    this._RemoteGarroraCustomer = null;
                    // The grouping lookup comes first: the newest Remote record with minor
                    // Remote_Desktop in the grouping that is not superseded. The direct
                    // RemoteLicenceID is read only when that finds nothing; both reads use the
                    // Archived option, the second through the one-argument constructor.
                    if (this.GarroraCustomerIDGrouping > 0)
                    {
                        int licenceID = GalbeZoCustomer.GetID(this.GarroraCustomerIDGrouping, eMajorFlavour.Remote, eMinorFlavour.Remote_Desktop);
                        if (licenceID > 0)
                        {
                            this._RemoteGarroraCustomer = new GalbeZoCustomer(licenceID, eReadOptions.Archived);
                        }
                    }
                    if (this._RemoteLicenceID > 0 && this._RemoteGarroraCustomer == null)
                    {
                        this._RemoteGarroraCustomer = new GalbeZoCustomer(_RemoteLicenceID);
                    }
                    this.RemoteGarroraCustomer_CACHED = true;
                }
                return _RemoteGarroraCustomer;
            }            
        }

        /// <summary>
        /// Private, so unlike RemoteGarroraCustomer_CACHED it cannot be reset from outside this
        /// class.
        /// </summary>
        [GarroraCacheFlag]
        private bool JobsGarroraCustomer_CACHED = false;
        private GalbeZoCustomer _JobsGarroraCustomer = null;
        public GalbeZoCustomer JobsGarroraCustomer
        {
            get
            {
                // Same caching as RemoteGarroraCustomer: the result, null included, is kept until
                // JobsGarroraCustomer_CACHED is reset.
                if (this.JobsGarroraCustomer_CACHED == false)
                {
                    this._JobsGarroraCustomer = null;
                    // The grouping's newest Jobs activation that has not been superseded wins over
                    // the direct GarroraJobsLicenceID.
                    if (this.GarroraCustomerIDGrouping > 0)
                    {
                        int licenceID = GalbeZoCustomer.GetID(this.GarroraCustomerIDGrouping, eMajorFlavour.GarroraJobsActivation, eMinorFlavour.Garrora_Jobs);
                        if (licenceID > 0)
                        {
                            this._JobsGarroraCustomer = new GalbeZoCustomer(licenceID, eReadOptions.Archived);
                        }
                    }
                    if (this._GarroraJobsLicenceID > 0 && this._JobsGarroraCustomer == null)
                    {
                        this._JobsGarroraCustomer = new GalbeZoCustomer(_GarroraJobsLicenceID);
                    }
                    this.JobsGarroraCustomer_CACHED = true;
                }
                return _JobsGarroraCustomer;
            }
        }

        public eMinorFlavour RO_Product_Minor
        {
            // Parses RO_Product ignoring case. Enum.Parse throws on null, empty or unknown names,
            // and the empty catch then leaves Lite. Numeric text parses too: a string of digits
            // gives that underlying value even when no member has it, and Application shows such a
            // value as "Unknown".
            get
            {
                eMinorFlavour temp = eMinorFlavour.Lite;
                try
                {
                    temp = (eMinorFlavour)Enum.Parse(typeof(eMinorFlavour), _RO_Product, true);
                }
                catch
                { }
                return temp;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Uses ID -1, so nothing is read; the private GetList loader starts each row from this
        /// constructor and fills the object with LoadData.
        /// </summary>
        public GalbeZoCustomer()
            : this(-1)
        { }

        public GalbeZoCustomer(int ItemID)
            : this(ItemID, eReadOptions.Archived)
        { }

        public GalbeZoCustomer(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            // History keeping is turned off for this type. Only a positive ID reads the database;
            // 0 or a negative ID leaves every field at its default.
            _keepHistory = false;
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }
        #endregion

        #region GalbeZoCustomer Specific
        public static int GetID(string licenseCode)
        {
            // Returns the ID of the most recently added record with exactly this code, or 0 when
            // no row matches, through GetValueOrDefault. Quotes in the code are doubled first.
            return Sql.ExecuteGetFirstValue(Sql.Format("select id from {0} where [ProductCode] = '{1}' {!dad}  order by DateAdded desc", DatabaseTableName, EscapeSqlText(licenseCode))).GetValueOrDefault();
        }

        /// <summary>
        /// Doubles each single quote so the value stays one SQL string literal; for example it's
        /// becomes it''s. Null comes back as null.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public static int GetID(int garroraCustomerIDGrouping, eMajorFlavour major, eMinorFlavour minor)
        {
            // Matches the grouping, both flavours by stored name, and a SupersededByID of 0, and
            // returns the newest match by DateAdded or 0. hasNewRemote, getNewRemoteLicenceID,
            // RemoteGarroraCustomer and JobsGarroraCustomer all look records up through this.
            return Sql.ExecuteGetFirstValue(Sql.Format("select id from {0} where [GarroraCustomerIDGrouping] = '{1}' and [ApplicationMajor] = '{2}' and [ApplicationMinor] = '{3}' and [supersededByID] = 0 {!dad}  order by DateAdded desc", DatabaseTableName, garroraCustomerIDGrouping, major, minor)).GetValueOrDefault();
        }

        public static int Find(string name, string key)
        {
            // Both the company name and the code must match exactly; several matches return the
            // newest by DateAdded, and no match returns 0.
            return Sql.ExecuteGetFirstValue(Sql.Format("select id from {0} where [CompanyName]='{1}' and [ProductCode] = '{2}' {!dad} order by DateAdded desc ", DatabaseTableName, EscapeSqlText(name), EscapeSqlText(key))).GetValueOrDefault();
        }

        public enum eDemoType
        {
            FirstDemo,
            SecondDemo
        }

        public static int Find(string name, eDemoType demoType, eMajorFlavour majorFlavour, eMinorFlavour minorFlavour)
        {
            // The flavour names are joined into the text before Sql.Format, while the company name
            // goes in escaped as {1}.
            string majorMinorCriteria = "[ApplicationMajor] = '" + majorFlavour.ToString() + "' AND [ApplicationMinor] = '" + minorFlavour.ToString() + "' AND ";
            string select;
            // FirstDemo requires RO_Demo1 true and SecondDemo requires RO_Demo2 true; any other
            // value, which only a cast can produce, drops the demo test. There is no order by, so
            // with several matches the database decides which ID comes first.
            if (demoType == eDemoType.FirstDemo)
            {
                select = "select id from {0} where " + majorMinorCriteria + " [CompanyName]='{1}' and ro_demo1 = {true} {!dad}";
            }
            else if (demoType == eDemoType.SecondDemo)
            {
                select = "select id from {0} where " + majorMinorCriteria + " [CompanyName]='{1}' and ro_demo2 = {true} {!dad}";
            }
            else
            {
                select = "select id from {0} where " + majorMinorCriteria + " [CompanyName]='{1}' {!dad}";
            }
            select = Sql.Format(select, DatabaseTableName, EscapeSqlText(name));

            return Sql.ExecuteGetFirstValue(select).GetValueOrDefault();
        }

        public static List<GalbeZoCustomer> GetPrecededList(int id)
        {
            // Lists the records whose SupersededByID equals id, which are the ones that id
            // replaced, without locking or an event container.
            return GetList(Sql.Format("select * from {0} where supersededByID={1} {!dad}", DatabaseTableName, id), false, null);
        }

        public static List<GalbeZoCustomer> GetPrecededList(int id, bool includeDeleted)
        {
            // Same query as the overload above, except that the {!dad} token is added only when
            // includeDeleted is false.
            string sqlText = "select * from {0} where supersededByID={1}";
            if (includeDeleted == false)
            {
                sqlText += " {!dad}";
            }
            sqlText = Sql.Format(sqlText, DatabaseTableName, id);
            return GetList(sqlText, false, null);
        }

        public static List<GalbeZoCustomer> GetListForGarrora4ID(int garrora4ID)
        {
            // Lists every record linked to the given customer ID through CustomerID_INCLIK4_DB,
            // without locking.
            return GetList(Sql.Format("select * from {0} where CustomerID_INCLIK4_DB={1} {!dad}", DatabaseTableName, garrora4ID), false, null);
        }

        /// <summary>
        /// Gets list of customer activations, optionally leaving out demo, superseded and expired ones
        /// </summary>
        public static List<GalbeZoCustomer> GetList(bool demo, bool superseded, bool expired, bool useLocking, TDataEventContainer dec)
        {
            // Starting with "where 1=1" lets each optional filter begin with "and", whatever mix
            // is chosen. For example, demo false, superseded true and expired false add only the
            // demo-flag test and the expiry test. Expiry is checked against GetDate(), the
            // database server's clock, and a null RO_ExpirationDate counts as not expired.
            string select = "select * from {0} where 1=1 ";
            if (demo == false)
            {
                select += "and (RO_Demo1 = {false} and RO_Demo2 = {false}) ";
            }
            if (superseded == false)
            {
                select += "and supersededByID = 0 ";
            }
            if (expired == false)
            {
                select += "and (RO_ExpirationDate is null or RO_ExpirationDate > GetDate()) ";
            }
            select += "  {!dad}";
            select = Sql.Format(select, DatabaseTableName);
            return GetList(select, useLocking, dec);
        }

        public static List<GalbeZoCustomer> GetList(bool demo, bool superseded, bool expired, bool useLocking, bool includeDeleted, TDataEventContainer dec)
        {
            // Same filters as the overload above; the only difference is that the {!dad} token is
            // added only when includeDeleted is false.
            string select = "select * from {0} where 1=1 ";
            if (demo == false)
            {
                select += "and (RO_Demo1 = {false} and RO_Demo2 = {false}) ";
            }
            if (superseded == false)
            {
                select += "and supersededByID = 0 ";
            }
            if (expired == false)
            {
                select += "and (RO_ExpirationDate is null or RO_ExpirationDate > GetDate()) ";
            }
            if (includeDeleted == false)
            {
                select += "  {!dad}";
            }
            select = Sql.Format(select, DatabaseTableName);
            return GetList(select, useLocking, dec);
        }

        public static List<GalbeZoCustomer> GetList(bool demo, bool superseded, bool expired, bool useLocking, Core.eMajorFlavour majorFlavour, TDataEventContainer dec)
        {
            // Adds an ApplicationMajor test unless majorFlavour is Unknown. The flavour is always
            // passed to Sql.Format as {1}; when the test is left out, that argument goes unused.
            string select = "select * from {0} where 1=1 ";
            if (demo == false)
            {
                select += "and (RO_Demo1 = {false} and RO_Demo2 = {false}) ";
            }
            if (superseded == false)
            {
                select += "and supersededByID = 0 ";
            }
            if (expired == false)
            {
                select += "and (RO_ExpirationDate is null or RO_ExpirationDate > GetDate()) ";
            }
            if (majorFlavour != eMajorFlavour.Unknown)
            {
                select += "and ApplicationMajor = '{1}'";
            }
            select += "  {!dad}";
            select = Sql.Format(select, DatabaseTableName, majorFlavour);
            return GetList(select, useLocking, dec);
        }

        public static List<GalbeZoCustomer> GetList()
        {
            // Lists every row the {!dad} token lets through, with locking turned on for each
            // object.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName), true, null);
        }

        public static List<GalbeZoCustomer> GetListByGarroraJobsID(int GarroraJobsLicenceID)
        {
            // Lists the records that point at the given Jobs record through GarroraJobsLicenceID,
            // with locking turned on.
            return GetList(Sql.Format("select * from {0} where [GarroraJobsLicenceID] = {1} {!dad}", DatabaseTableName, GarroraJobsLicenceID), true, null);
        }
        public static List<GalbeZoCustomer> GetListByRemoteID(int RemoteLicenceID)
        {
            // Lists the records that point at the given Remote record through RemoteLicenceID,
            // with locking turned on.
            return GetList(Sql.Format("select * from {0} where [RemoteLicenceID] = {1} {!dad}", DatabaseTableName, RemoteLicenceID), true, null);
        }

        public static List<GalbeZoCustomer> GetListByProductCode(string productCode)
        {
            return GetList(Sql.Format("select * from {0} where [ProductCode] = '{1}' {!dad}", DatabaseTableName, EscapeSqlText(productCode)), true, null);
        }

		public static List<GalbeZoCustomer> GetListByRemote2016ID(int RemoteLicenceID, eMinorFlavour remoteFlavour)
		{
			string columnName = "";
			// Picks the slot column with the same flavour mapping as getNewRemoteLicenceID and
			// setNewRemoteLicenceID, then lists every record whose slot holds the given ID.
			switch (remoteFlavour)
			{
				case eMinorFlavour.Remote2016_Sales: columnName = "RemoteLicence1ID"; break;
				case eMinorFlavour.Remote2016_Engineer: columnName = "RemoteLicence2ID"; break;
				case eMinorFlavour.Remote2016_Customer: columnName = "RemoteLicence3ID"; break;
				case eMinorFlavour.Remote2016_ServiceManager: columnName = "RemoteLicence4ID"; break;
			}

			string sqlText = Sql.Format("select * from {0} where [{1}] = {2} {!dad}", DatabaseTableName, columnName, RemoteLicenceID);

			return GetList(sqlText, true, null);
		}


		public static List<GalbeZoCustomer> GetListByGarroraCustomerIDGrounping(GalbeZoCustomer parentActivation)
        {
            // Lists the records that share the parent's grouping and are not superseded, the
            // parent included if it is not superseded itself. A parent with grouping 0 matches
            // every record whose grouping is 0.
            return GetList(Sql.Format("select * from {0} where GarroraCustomerIDGrouping = {1} and SupersededByID = 0 {!dad}", DatabaseTableName, parentActivation.GarroraCustomerIDGrouping), true, null);
        }

        private static List<GalbeZoCustomer> GetList(string sqlText, bool useLocking, TDataEventContainer dec)
        {
            GalbeZoCustomer o = new GalbeZoCustomer();
            List<GalbeZoCustomer> list = new List<GalbeZoCustomer>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            // A maxR of -1 means no row limit; a value of 0 or more would stop the loop after that
            // many rows.
            int maxR = -1;

            try
            {
                // GetListEnd in the finally runs on every exit, including the early return when no
                // reader is opened and any exception from LoadData, which then propagates and
                // discards the rows already read.
                dbc = GetListStart(sqlText, null, null, false);
                if (dbc.dataReader == null)
                {
                    return list;
                }

                int r = 0;
                while (dbc.dataReader.Read())
                {
                    r++;
                    o = new GalbeZoCustomer();
                    // Each row gets a new object loaded from the current reader row, and the
                    // locking flag and event container are set on it after loading.
                    o.LoadData(dbc.dataReader, false);
                    o.UseLockingForThisObject = useLocking;
                    if(dec != null) o.AddEventContainer(dec);
                    list.Add(o);
                    if (maxR >= 0 && r >= maxR)
                    {
                        break;
                    }
                }
            }
            finally
            {
                GetListEnd(dbc, null);
            }
            return list;
        }

        /// <summary>
        /// Returns all the rest of the garrora trails after this clikcustomer
        /// i.e. all the ones that are supersceed the passed arguement
        /// </summary>
        /// <returns></returns>
        public static List<int> GetGarroraCustomersIDs(int id)
        {
            // The result starts with id itself, then follows SupersededByID forward. If 10 is
            // superseded by 12, 12 by 15 and 15 by none, GetGarroraCustomersIDs(10) returns [10,
            // 12, 15]. An id of 0 or below, or one with no row, gives an empty list.
            int currentID = id;

            List<int> toReturn = new List<int>();

            if (currentID > 0)
            {
                if (RecordExists(DatabaseTableName, currentID))
                {
                    // The starting record is read with the Active option, while the first walk
                    // reads each successor through the one-argument constructor, which uses
                    // Archived.
                    GalbeZoCustomer currentGarroraCustomer = new GalbeZoCustomer(currentID, eReadOptions.Active);
                    toReturn.Add(currentID);

                    //Going To the Future
                    GalbeZoCustomer garroraCustomerSearch = currentGarroraCustomer;

                    try
                    {
                        // The walk stops at the first successor that cannot be read, and the IDs
                        // collected so far are kept.
                        while (garroraCustomerSearch.SupersededByID > 0)
                        {
                            garroraCustomerSearch = new GalbeZoCustomer(garroraCustomerSearch.SupersededByID);
                            toReturn.Add(garroraCustomerSearch.ID);
                        }
                    }
                    catch
                    {
                        //Couldnt find so ignore
                    }

                    // A second walk from the start reads each successor with the Active option and
                    // adds only IDs not already listed, so entries found by the first walk are not
                    // repeated.
                    if (currentGarroraCustomer.SupersededByID > 0)
                    {
                        try
                        {
                            while (currentGarroraCustomer.SupersededByID != 0)
                            {
                                currentGarroraCustomer = new GalbeZoCustomer(currentGarroraCustomer.SupersededByID, eReadOptions.Active);
                                if (!toReturn.Contains(currentGarroraCustomer.ID))
                                {
                                    toReturn.Add(currentGarroraCustomer.ID);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            //Nothing to do
                        }
                    }
                }
            }
            return toReturn;
        }


        #endregion

        #region TBase Overrides
        protected override eDeleteMethod DeleteMethod()
        {
            // Tells the base class to use its Archive delete method for this type.
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList Values = new ArrayList();
            // Starts from the current version; DoUpdate changes it through ref, and it is copied
            // back only after a write.
            int newVersionNumber = VersionNumber;

            // Nothing is written for an unchanged record that is not a draft, but the price list
            // save at the end still runs.
            if (SomethingChanged || isDraft)
            {
                // With an empty or null ProductCode the decode is skipped, and the RO_ fields keep
                // their loaded values.
                if (ProductCode != null && ProductCode != string.Empty)
                {
                    Activation garroraActivationForView = new Activation(CompanyName, ProductCode);
                    // The decoded minor flavour is stored by name, which RO_Product_Minor,
                    // Application and Status later read back.
                    _RO_Product = garroraActivationForView.MinorFlavour.ToString();
                    _RO_Licences = garroraActivationForView.Licences;
                    if (garroraActivationForView.MinorVersion > -1)
                    {
                        _RO_MinorVersion = garroraActivationForView.MinorVersion;
                    }
                    _RO_PaidFor = garroraActivationForView.PaidFor;
                    // Both demo flags are replaced on each decode, while RO_ExpirationDate below
                    // is replaced only when a date is present.
                    _RO_Demo1 = garroraActivationForView.DemoByProductCode;
                    _RO_Demo2 = garroraActivationForView.SecondDemo;

                    if (garroraActivationForView.Date != DateTime.MinValue)
                    {
                        _RO_ExpirationDate = garroraActivationForView.Date;
                    }
                    // One character per feature flag, in order. For example, flags {true, false,
                    // true} give "101". RO_GarroraJobsDemo reads index 7 of this string.
                    _RO_Features = "";
                    for (int i = 0; i < garroraActivationForView.AdditionalFeatures.Length; i++)
                    {
                        if (garroraActivationForView.AdditionalFeatures[i] == true)
                            _RO_Features += "1";
                        else
                            _RO_Features += "0";
                    }
                }

                // A successor link survives only if that record can be read, with any read option,
                // and has exactly the same CompanyName. Otherwise it is set to 0 through the
                // setter before the columns are collected, so the cleared value is what gets
                // written.
                if (SupersededByID > 0)
                {
                    try
                    {
                        GalbeZoCustomer superseedingGarroraCustomer = new GalbeZoCustomer(SupersededByID, eReadOptions.Any_USE_WITH_CARE);
                        if (superseedingGarroraCustomer.CompanyName != CompanyName)
                        {
                            SupersededByID = 0;
                        }
                    }
                    catch
                    {
                        SupersededByID = 0;
                    }
                }

                // These column names must match the ones read in LoadDataSpecific; a property
                // added to only one list is lost on save or on load.
                Values.Add(new columnInfo("SupersededByID", SupersededByID));
                Values.Add(new columnInfo("RemoteLicenceID", RemoteLicenceID));
                Values.Add(new columnInfo("GarroraJobsLicenceID", GarroraJobsLicenceID));
                Values.Add(new columnInfo("RemoteLicence1ID", RemoteLicence1ID));
                Values.Add(new columnInfo("RemoteLicence2ID", RemoteLicence2ID));
                Values.Add(new columnInfo("RemoteLicence3ID", RemoteLicence3ID));
                Values.Add(new columnInfo("RemoteLicence4ID", RemoteLicence4ID));
                Values.Add(new columnInfo("GarroraCustomerIDGrouping", GarroraCustomerIDGrouping));

                Values.Add(new columnInfo("LicencesInUse", LicencesInUse));
                Values.Add(new columnInfo("MachineName", MachineName));
                Values.Add(new columnInfo("IP", IP));

                Values.Add(new columnInfo("ProductCode", ProductCode));
                Values.Add(new columnInfo("KeySent", KeySent));

                // Uses the property rather than the field, so a linked record writes the
                // cover-derived value.
                Values.Add(new columnInfo("AllowUpdates", AllowUpdates));
                Values.Add(new columnInfo("InvoicePaid", InvoicePaid));
                Values.Add(new columnInfo("TimesActivated", TimesActivated));
                Values.Add(new columnInfo("TimesSeen", TimesSeen));
                Values.Add(new columnInfo("Activated", Activated));
                Values.Add(new columnInfo("CompanyName", CompanyName));
                Values.Add(new columnInfo("Contact", Contact));
                Values.Add(new columnInfo("Email", Email));
                Values.Add(new columnInfo("Telephone", Telephone));
                Values.Add(new columnInfo("BatchCode", BatchCode));
                // Enum values are stored as names, which LoadDataSpecific and the static lookups
                // expect.
                Values.Add(new columnInfo("ApplicationMajor", ApplicationMajor.ToString()));
                Values.Add(new columnInfo("ApplicationMinor", ApplicationMinor.ToString()));
                Values.Add(new columnInfo("ApplicationVersion", ApplicationVersion));
                Values.Add(new columnInfo("CoreVersion", CoreVersion));
                Values.Add(new columnInfo("AllowBackups", AllowBackups));
                Values.Add(new columnInfo("LastBackup", LastBackup));
                Values.Add(new columnInfo("NextBackup", NextBackup));
                Values.Add(new columnInfo("BackupASAP", BackupASAP));
                Values.Add(new columnInfo("NumberOfBackups", NumberOfBackups));
                // The RO_ values come from the fields refreshed by the decode above.
                Values.Add(new columnInfo("RO_Demo1", _RO_Demo1));
                Values.Add(new columnInfo("RO_Demo2", _RO_Demo2));
                Values.Add(new columnInfo("RO_ExpirationDate", _RO_ExpirationDate));
                Values.Add(new columnInfo("RO_PaidFor", _RO_PaidFor));
                Values.Add(new columnInfo("RO_Product", _RO_Product));
                Values.Add(new columnInfo("RO_Licences", _RO_Licences));
                Values.Add(new columnInfo("RO_MinorVersion", _RO_MinorVersion));
                Values.Add(new columnInfo("RO_Features", _RO_Features));
                Values.Add(new columnInfo("CustomerID_INCLIK4_DB", _CustomerID_INCLIK4_DB));

                // DoUpdate returns the ID to keep, so a new record gets its database ID here.
                ID = DoUpdate(Values, ref newVersionNumber, isDraft);

                if (!isDraft)
                {
                    // A version number of 1 after a save that is not a draft means the row was
                    // just added, and one permanent audit entry is written naming the company, the
                    // licence count and the current user's ID.
                    if (newVersionNumber == 1)
                    {
                        // Added to Database
                        TUserInfo userInfo = GetUserInfo();
                        string title = string.Format("Company [{0}] has {1} licenses (userID {2})", _CompanyName, _RO_Licences, userInfo.UserID);
                        TAudit.Write(TConst.eAuditLevel.Permanent, TConst.AuditType.Add, title, this, _databaseTableName, ID, "", "", "");
                    }
                }
                VersionNumber = newVersionNumber;
            }

            // The price list is saved on its own whenever it has changes, even if this record had
            // none. It is only present once GarroraCustomerBasePrice has been read. A new one (ID
            // 0 or below) is added first and then updated.
            if (_GarroraCustomerBasePrice != null && _GarroraCustomerBasePrice.SomethingChanged)
            {
                if (_GarroraCustomerBasePrice.ID <= 0)
                {
                    _GarroraCustomerBasePrice.Add();
                }
                _GarroraCustomerBasePrice.Update();
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Each AssignValue call passes the current field first, which sets the result
                // type. All reads share one try, so an IndexOutOfRangeException for a missing
                // column is passed to MissingColumnError, and every field after that column keeps
                // its previous value.
                _SupersededByID = TBase.AssignValue(_SupersededByID, dr["SupersededByID"]);
                _RemoteLicenceID = TBase.AssignValue(_RemoteLicenceID, dr["RemoteLicenceID"]);
                _GarroraJobsLicenceID = TBase.AssignValue(_GarroraJobsLicenceID, dr["GarroraJobsLicenceID"]);
                _RemoteLicence1ID = TBase.AssignValue(_RemoteLicence1ID, dr["RemoteLicence1ID"]);
                _RemoteLicence2ID = TBase.AssignValue(_RemoteLicence2ID, dr["RemoteLicence2ID"]);
                _RemoteLicence3ID = TBase.AssignValue(_RemoteLicence3ID, dr["RemoteLicence3ID"]);
                _RemoteLicence4ID = TBase.AssignValue(_RemoteLicence4ID, dr["RemoteLicence4ID"]);
                _GarroraCustomerIDGrouping = TBase.AssignValue(_GarroraCustomerIDGrouping, dr["GarroraCustomerIDGrouping"]);
                _LicencesInUse = TBase.AssignValue(_LicencesInUse, dr["LicencesInUse"]);
                _CompanyName = TBase.AssignValue(_CompanyName, dr["CompanyName"]);
                _Contact = TBase.AssignValue(_Contact, dr["Contact"]);
                _Email = TBase.AssignValue(_Email, dr["EMail"]);
                _Telephone = TBase.AssignValue(_Telephone, dr["Telephone"]);
                _BatchCode = TBase.AssignValue(_BatchCode, dr["BatchCode"]);
                _ProductCode = TBase.AssignValue(_ProductCode, dr["ProductCode"]);
                _KeySent = TBase.AssignValue(_KeySent, dr["KeySent"]);
                _AllowUpdates = TBase.AssignValue(_AllowUpdates, dr["AllowUpdates"]);
                _InvoicePaid = TBase.AssignValue(_InvoicePaid, dr["InvoicePaid"]);
                _TimesActivated = TBase.AssignValue(_TimesActivated, dr["TimesActivated"]);
                _TimesSeen = TBase.AssignValue(_TimesSeen, dr["TimesSeen"]);
                _Activated = TBase.AssignValue(_Activated, dr["Activated"]);

                string tempEnumConvert = "";

                // Both flavour columns are read as text into one shared string and parsed ignoring
                // case. A name that fails to parse gives Unknown or unknown rather than an
                // exception, and GarroraCustomerBasePrice is then not built.
                tempEnumConvert = TBase.AssignValue(tempEnumConvert, dr["ApplicationMajor"]);
                try
                {
                    _ApplicationMajor = (eMajorFlavour)Enum.Parse(typeof(eMajorFlavour), tempEnumConvert, true);
                }
                catch
                { _ApplicationMajor = eMajorFlavour.Unknown; }
                tempEnumConvert = TBase.AssignValue(tempEnumConvert, dr["ApplicationMinor"]);
                try
                {
                    _ApplicationMinor = (eMinorFlavour)Enum.Parse(typeof(eMinorFlavour), tempEnumConvert, true);
                }
                catch
                { _ApplicationMinor = eMinorFlavour.unknown; }

                _ApplicationVersion = TBase.AssignValue(_ApplicationVersion, dr["ApplicationVersion"]);
                _CoreVersion = TBase.AssignValue(_CoreVersion, dr["CoreVersion"]);
                _AllowBackups = TBase.AssignValue(_AllowBackups, dr["AllowBackups"]);
                _LastBackup = TBase.AssignValue(_LastBackup, dr["LastBackup"]);
                _NextBackup = TBase.AssignValue(_NextBackup, dr["NextBackup"]);
                _BackupASAP = TBase.AssignValue(_BackupASAP, dr["BackupASAP"]);
                _NumberOfBackups = TBase.AssignValue(_NumberOfBackups, dr["NumberOfBackups"]);
                _MachineName = TBase.AssignValue(_MachineName, dr["MachineName"]);
                _IP = TBase.AssignValue(_IP, dr["IP"]);
                _RO_Demo1 = TBase.AssignValue(_RO_Demo1, dr["RO_Demo1"]);
                _RO_Demo2 = TBase.AssignValue(_RO_Demo2, dr["RO_Demo2"]);
                _RO_ExpirationDate = TBase.AssignValue(_RO_ExpirationDate, dr["RO_ExpirationDate"]);
                _RO_Product = TBase.AssignValue(_RO_Product, dr["RO_Product"]);
                _RO_Licences = TBase.AssignValue(_RO_Licences, dr["RO_Licences"]);
                _RO_MinorVersion = TBase.AssignValue(_RO_MinorVersion, dr["RO_MinorVersion"]);
                _RO_Features = TBase.AssignValue(_RO_Features, dr["RO_Features"]);
                _RO_PaidFor = TBase.AssignValue(_RO_PaidFor, dr["RO_PaidFor"]);
                _CustomerID_INCLIK4_DB = TBase.AssignValue(_CustomerID_INCLIK4_DB, dr["CustomerID_INCLIK4_DB"]);
            }
            catch (System.IndexOutOfRangeException ex)
            {
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
        #endregion

        #region Enums
        /// <summary>
        /// Produced by the three cover status properties: noContract when no contract passes the
        /// filter, then expired, expires30days or OK from the latest end date, and unknown when no
        /// date is found. GarroraCoverText and ELLATRACoverText show OK and unknown by their names.
        /// </summary>
        public enum eCoverStatus
        {
            unknown,
            noContract,
            expired,
            expires30days,
            OK
        }
        #endregion
    }
}
