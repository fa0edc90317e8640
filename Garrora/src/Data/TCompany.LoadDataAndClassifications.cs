/*
 * Loads a company record from a data reader into its backing fields and exposes related data that
 * is loaded on first read and then cached. Most lazy properties follow one pattern: test a
 * `_CACHED` flag, load through a static `Get`/`GetList` or a search of an in-memory list, set the
 * flag and return the stored field. The clear methods only reset flags, so the next read reloads.
 * Classification-backed values look up a link in `ClassificationContainer` by internal identifier
 * and, if none exists, create one. Their setters pass through `propertyChangeChecks` before
 * writing and then call `afterPropertyChanged`.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Garrora.Attributes;
using Garrora.Data.X;
using Garrora.Interfaces;
using Garrora.SLA;
using Garrora.Search;

namespace Garrora.Data
{
    public partial class TCompany : TBase, IDuplicateCheck<TCompany>, IHasNotes, IHasDocuments, IHasEmailRefreshThread
                                                                    , IHasClassifications, IIsLinkable, IHasRates, IHasCostRates, IHasCurrency, IHasJobSheets, IHasQuotes, IHasInvoices, IHasSalesOrders
                                                                    , IHasContact, IHasContactItems, IHasPurchaseOrders, IHasPurchaseInvoices, IIsGenericSearchable, INetworkNotifyOnDelete, IHasContacts, IHasAddresses
                                                                    , IHasProjects, IHasIncidents, IHasInvoicesAndCredits, IHasCalls, IHasRefrigerentTransactions, IBase, IHasQualifications, IRemoteCustomerIsolation, IRemoteSiteIsolation, IObjectWithSLA
                                                                    , IChksum, IIsSyncable, IAudit, ISupportsPropertyChangeNotificationsV2
    {
        public enum eCompanyClassificationType
        {
            Customer,
            Supplier,
            Other
        }

        public enum eCompanyType
        {
            Person,
            Company,
            Unknown
        }

        /// <summary>
        /// Resolved once, when the type is initialised, from the metadata entry for `TCompany`. It
        /// is used as the foreign-table key for loading refrigerant allocations and qualifications,
        /// as the `ForeignTable` of Oftec items and in the missing-column report.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TCompany)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TCompany)].FriendlyName;

        /// <summary>
        /// Columns are read one at a time in the order written, and each result replaces its field.
        /// `DbDataReader`'s name indexer throws `IndexOutOfRangeException` for an unknown column,
        /// so a missing column stops the sequence at that point. Fields after it keep their earlier
        /// values, and the contact item generation and the `deletedInvoiceAddress` reset are
        /// skipped.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            // Starts as an empty string so that `AssignValue` receives a string-typed first
            // argument. The value is only used to derive `_Type` further down and is not kept.
            string recordType = "";
            try
            {
                recordType = AssignValue(recordType, dr["RecordType"]);
                _CompanyName = AssignValue(_CompanyName, dr["CompanyName"]);
                _FirstName = AssignValue(_FirstName, dr["FirstName"]);
                _Salutation = AssignValue(_Salutation, dr["Salutation"]);
                _Surname = AssignValue(_Surname, dr["Surname"]);
                _Customer = AssignValue(_Customer, dr["Customer"]);
                _Supplier = AssignValue(_Supplier, dr["Supplier"]);
                _Other = AssignValue(_Other, dr["Other"]);
                _CurrencyID = AssignValue(_CurrencyID, dr["CurrencyID"]);
                _DurationFromBase = AssignValue(_DurationFromBase, dr["DurationFromBase"]);
                _DistanceFromBase = AssignValue(_DistanceFromBase, dr["DistanceFromBase"]);
                _AccountManagerID = AssignValue(_AccountManagerID, dr["AccountManagerID"]);
                _TravelAtWorkRates = AssignValue(_TravelAtWorkRates, dr["TravelAtWorkRates"]);
                _CustomerAccountCode = AssignValue(_CustomerAccountCode, dr["CustomerAccountCode"]);
                _SupplierAccountCode = AssignValue(_SupplierAccountCode, dr["SupplierAccountCode"]);
                // Both nominal code fields are filled from columns whose names end in "2", not
                // from columns named after the fields. A change to the table must update these
                // strings.
                _CustomerNominalCode = AssignValue(_CustomerNominalCode, dr["CustomerNominalCode2"]);
                _SupplierNominalCode = AssignValue(_SupplierNominalCode, dr["SupplierNominalCode2"]);
                _OverrideProductVATCode = AssignValue(_OverrideProductVATCode, dr["OverrideProductVATCode"]);
                _GeneralVATCode = AssignValue(_GeneralVATCode, dr["GeneralVATCode"]);
                _MaterialsVATCode = AssignValue(_MaterialsVATCode, dr["MaterialsVATCode"]);
                _LabourVATCode = AssignValue(_LabourVATCode, dr["LabourVATCode"]);
                _MiscVATCode = AssignValue(_MiscVATCode, dr["MiscVATCode"]);
                _CarriageVATCode = AssignValue(_CarriageVATCode, dr["CarriageVATCode"]);
                _CalloutVATCode = AssignValue(_CalloutVATCode, dr["CalloutVATCode"]);
                _Terms = AssignValue(_Terms, dr["Terms"]);
                _NettMonthly = AssignValue(_NettMonthly, dr["NettMonthly"]);
                _AccountsDepartment = AssignValue(_AccountsDepartment, dr["AccountsDepartment"]);
                _VATNumber = AssignValue(_VATNumber, dr["VATNumber"]);
                _ContactItemDisplaySerialization = AssignValue(_ContactItemDisplaySerialization, dr["ContactItemDisplaySerialization"]);
                // The serialized display text is truncated as soon as it is read, so the truncated
                // form is what is stored and what is passed to `GenerateContactItemSerialization`
                // below.
                _ContactItemDisplaySerialization = ContactItem.TruncSerialisedDisplayText(_ContactItemDisplaySerialization);
                _QBCustomerListID = AssignValue(_QBCustomerListID, dr["QBCustomerListID"]);
                _QBSupplierListID = AssignValue(_QBSupplierListID, dr["QBSupplierListID"]);
                _OnHold = AssignValue(_OnHold, dr["OnHold"]);
                _OnHoldDate = AssignValue(_OnHoldDate, dr["OnHoldDate"]);
                _Commissioned = AssignValue(_Commissioned, dr["Commissioned"]);
                _CashOnly = AssignValue(_CashOnly, dr["CashOnly"]);
                _CeasedTrading = AssignValue(_CeasedTrading, dr["CeasedTrading"]);
                _CeasedTradingDate = AssignValue(_CeasedTradingDate, dr["CeasedTradingDate"]);
                _CreditLimit = AssignValue(_CreditLimit, dr["CreditLimit"]);
                _MarkupDiscount = AssignValue(_MarkupDiscount, dr["MarkupDiscount"]);
                // Must come after the `RecordType` read, because `recordType` is still the empty
                // initial string until then.
                _Type = GetCompanyType(recordType);
                _Sage200SalesCostCentre = AssignValue(_Sage200SalesCostCentre, dr["Sage200SalesCostCentre"]);
                _Sage200SalesDept = AssignValue(_Sage200SalesDept, dr["Sage200SalesDept"]);
                _Sage200PurchaseCostCentre = AssignValue(_Sage200PurchaseCostCentre, dr["Sage200PurchaseCostCentre"]);
                _Sage200PurchaseDept = AssignValue(_Sage200PurchaseDept, dr["Sage200PurchaseDept"]);
                _MiscDescription = AssignValue(_MiscDescription, dr["MiscDescription"]);
                _MiscColour = AssignValue(_MiscColour, dr["MiscColour"]);
                _Misc = AssignValue(_Misc, dr["Misc"]);
                _StatusClassificationID = AssignValue(_StatusClassificationID, dr["StatusClassificationID"]);
                _PrimarySLAType = AssignValue(_PrimarySLAType, dr["PrimarySLAType"]);
                _ContactsWithHubspotID = AssignValue(_ContactsWithHubspotID, dr["ContactsWithHubspotID"]);
                _Anonymised = AssignValue(_Anonymised, dr["Anonymised"]);
                _AnonymisedDate = AssignValue(_AnonymisedDate, dr["AnonymisedDate"]);

                // Builds contact items from the truncated serialization. It is reached only when
                // every column read above succeeded.
                ContactItem.GenerateContactItemSerialization(this, _ContactItemDisplaySerialization);

                // Ensure we read this in from the specified field!
                deletedInvoiceAddress = null;
            }
            catch (IndexOutOfRangeException e)
            {
                // Passes the table name and the exception message, which names the missing column.
                // The catch does not rethrow, so whether loading stops depends on
                // `MissingColumnError` itself.
                MissingColumnError(TCompany.DatabaseTableName, e.Message);
            }
        }

        /// <summary>
        /// Search results show the company name as the title, `DateAdded` as the date and the
        /// customer account code as the reference. The supplier account code is not used for
        /// searching.
        /// </summary>
        public string SearchTitle => CompanyName;
        public DateTime? SearchDateCreated => DateAdded;
        public string SearchRef => CustomerAccountCode;

        /// <summary>
        /// Only the flag is reset. The cached list stays in its field until the code that reads
        /// `Projects_CACHED` reloads it.
        /// </summary>
        public void ClearProjectsCachedFlag()
        {
            Projects_CACHED = false;
        }

        /// <summary>
        /// Returns the same list instance as `CallHistory`, so a call added through `CreateCall`
        /// appears in both.
        /// </summary>
        public List<TCall> Calls => CallHistory;

        public void ClearCallCachedFlag()
        {
            CallHistory_CACHED = false;
        }

        /// <summary>
        /// `ID` is copied when the call is created. The call is placed in `CallHistory` before
        /// `call.Add()` runs, so if `Add` throws, the call is still in the in-memory history.
        /// </summary>
        public TCall CreateCall(TCall.eCallType callType)
        {
            var call = new TCall(callType);
            call.CallDateAndTime = DateTime.Now;
            call.CompanyID = ID;
            CallHistory.Add(call);
            call.Add();
            return call;
        }

        /// <summary>
        /// Carries a single `TBase` object in a public field, set only through the constructor.
        /// </summary>
        public class ThreadEventArgs : EventArgs
        {
            public TBase BaseObject;

            public ThreadEventArgs(TBase baseObject)
            {
                this.BaseObject = baseObject;
            }
        }

        public string FriendlyDescription => CompanyName;

        /// <summary>
        /// A company has no calculated system charge, so this returns null unconditionally.
        /// </summary>
        public decimal? ActualSystemChargeCalculated => null;

        /// <summary>
        /// Effectively read-only: the setter discards the assigned value, so `Description` always
        /// reflects `_CompanyName`.
        /// </summary>
        public string Description
        {
            get
            {
                return _CompanyName;
            }
            set
            {
            }
        }

        #region Refrigerant


        /// <summary>
        /// Loaded once from the allocation records keyed by this table name and `ID`, then wrapped
        /// in a new `BindingList`. After `ClearTransactionCacheFlag`, the next read builds a fresh
        /// list, so references held to the old list do not see the reload.
        /// </summary>
        public BindingList<TRefrigerentAllocation> RefrigerentTransactions
        {
            get
            {
                if (!RefrigerentAllocations_CACHED)
                {
                    _RefrigerentAllocations = new BindingList<TRefrigerentAllocation>(TRefrigerentAllocation.GetList(DatabaseTableName, this.ID));
                    RefrigerentAllocations_CACHED = true;

                }

                return _RefrigerentAllocations;
            }
        }


        /// <summary>
        /// Builds a search for refrigerant allocations whose origin type equals this object's
        /// `_databaseTableName` and whose origin ID equals this company's `ID`. Only the listed
        /// display columns are fetched.
        /// </summary>
        public List<XRefrigerentAllocation> Allocations
        {
            get
            {
                if (!this.Allocations_CACHED)
                {
                    XRefrigerentAllocation xra = new XRefrigerentAllocation();
                    // With AND both criteria must match. For company ID 42, an allocation is
                    // returned only if its origin table is this table and its `OriginID` is 42. A
                    // record from another table with `OriginID` 42 is excluded.
                    TSearchCriteriaGroup scg = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                    scg.Items.Add(new TSearchCriteriaItem("Type (to)|(string)|RefrigerantAllocation|OriginTable|FGAS_ORIGIN_TYPE_DROPDOWN"
                            , eSearchOperator.EQUALS
                            , this._databaseTableName));
                    scg.Items.Add(new TSearchCriteriaItem("OriginID|(int)|RefrigerantAllocation|OriginID"
                            , eSearchOperator.EQUALS
                            , this.ID));

                    this._Allocations = xra.GetList<XRefrigerentAllocation>(new List<string>
                    {
                        "EngineerName",
                        "OriginDescription",
                        "DestinationDescription",
                        "Amount",
                        "TransactionType",
                        "AllocationDate",
                        "TransactionGUID",
                        "TransactionGroupingType"
                    }, scg, "", null); // Generates a query from another table (TRefrigerentAllocation) but allows only the above values

                    // The flag is set only after `GetList` returns, so if the query throws, the
                    // next read tries again.
                    this.Allocations_CACHED = true;
                }
                return this._Allocations;
            }
        }

        /// <summary>
        /// Resets the Allocations and RefrigerentTransactions caches.
        /// </summary>
        public void ClearTransactionCacheFlag()
        {
            this.Allocations_CACHED = false;
            this.RefrigerentAllocations_CACHED = false;
        }

        /// <summary>
        /// A company sets no upper bound on refrigerant, so the permitted range is 0 to
        /// `decimal.MaxValue`.
        /// </summary>
        public decimal MaxRefrigerant
        {
            get
            {
                return decimal.MaxValue;
            }
        }
        public decimal MinRefrigerant
        {
            get
            {
                return 0;
            }
        }
        #endregion Refrigerant

        #region Qualifications


        /// <summary>
        /// The lookup runs only when the Gas Safe pointer setting is positive, and it matches on
        /// the item's own `ID`. For pointer 15, it finds the qualification item whose `ID` is 15
        /// among this company's items. If nothing matches, null is cached. When the setting is 0 or
        /// less, the flag stays false and the current field value, normally null, is returned.
        /// </summary>
        public TQualificationItem GasSafeRegisterQualificationNumber
        {
            get
            {
                if (!GasSafeRegisterNumber_CACHED && Garrora.Settings.Certification.Common.GasSafeQualificationIDPointer > 0)
                {
                    _GasSafeRegisterNumber = Qualifications.Find(o => o.ID == Garrora.Settings.Certification.Common.GasSafeQualificationIDPointer);
                    GasSafeRegisterNumber_CACHED = true;
                }

                return _GasSafeRegisterNumber;
            }
        }

        /// <summary>
        /// Yields an empty string when there is no matching item. The setter ignores assigned
        /// values, so this can only be changed through the qualification item itself.
        /// </summary>
        [DataMember]
        public string GasSafeRegistration
        {
            get
            {
                return GasSafeRegisterQualificationNumber?.TrainingReference ?? "";
            }
            set
            {

            }
        }


        /// <summary>
        /// Loaded once for this table name and `ID`. The Gas Safe and Oftec lookups both search
        /// this list, so they trigger the load.
        /// </summary>
        public List<TQualificationItem> Qualifications
        {
            get
            {
                if (!QualificationItems_CACHED)
                {
                    _QualificationItems = TQualificationItem.GetList(
                                                        DatabaseTableName,
                                                        ID);
                    QualificationItems_CACHED = true;
                }

                return _QualificationItems;
            }
        }


        /// <summary>
        /// The lookup is gated on the `_Item` setting being positive, but it matches on the
        /// `_Qualification` setting. It also requires the item's `ForeignID` and `ForeignTable` to
        /// point at this company. A null result is cached like a found one.
        /// </summary>
        public TQualificationItem OftecRegisterQualificationNumber
        {
            get
            {
                if (!OftecRegisterNumber_CACHED && Garrora.Settings.Certification.Common.OftecQualificationIDPointer_Item > 0)
                {
                    _OftecRegisterNumber = Qualifications.Find(o => o.QualificationID == Garrora.Settings.Certification.Common.OftecQualificationIDPointer_Qualification
                                                                    && o.ForeignID == ID
                                                                    && o.ForeignTable == TCompany.DatabaseTableName);
                    OftecRegisterNumber_CACHED = true;
                }

                return _OftecRegisterNumber;
            }
        }

        [DataMember]
        public string OftecRegistration
        {
            get
            {
                return OftecRegisterQualificationNumber?.TrainingReference ?? "";
            }
            // Reading `OftecRegisterQualificationNumber` here runs the lookup first. If it finds
            // nothing, a new item linked to this company is created and registered through
            // `Add(false)` before `TrainingReference` is set. The new item is not added to
            // `Qualifications`. Unlike the other setters, this path skips `propertyChangeChecks`
            // and raises the change notification on every assignment.
            set
            {
                // If there isn't already a corresponding qualification item then create one.
                if (OftecRegisterQualificationNumber == null)
                {
                    this._OftecRegisterNumber = new TQualificationItem();

                    this._OftecRegisterNumber.QualificationID = Garrora.Settings.Certification.Common.OftecQualificationIDPointer_Qualification;
                    this._OftecRegisterNumber.ForeignTable = DatabaseTableName;
                    this._OftecRegisterNumber.ForeignID = ID;

                    this._OftecRegisterNumber.Add(false);
                }

                this._OftecRegisterNumber.TrainingReference = value;
                base.afterPropertyChanged(nameof(OftecRegistration));
            }
        }

        #endregion Qualifications

        /// <summary>
        /// The SLA descriptor is the company's `DisplayName`.
        /// </summary>
        public string SLADescriptor
        {
            get
            {
                return DisplayName;
            }
        }

        /// <summary>
        /// The getter loads the linker for this company once through
        /// `TServiceLevelAgreementLinker.Get`.
        /// </summary>
        public TServiceLevelAgreementLinker SLALinker
        {
            get
            {
                if (!SLALinker_CACHED)
                {
                    _SLALinker = TServiceLevelAgreementLinker.Get(this);
                    SLALinker_CACHED = true;
                }
                return _SLALinker;
            }
            set
            {
                // The old value passed to the change check is always -1, compared against the new
                // `SLAID`. For `SLAID` 7, the check compares -1 with 7. `value` must be non-null,
                // because `value.SLAID` is read before anything else.
                int originalValue = -1;
                if (propertyChangeChecks(this, originalValue, value.SLAID, nameof(SLALinker)))
                {
                    _SLALinker = value;
                    SLALinker_CACHED = true;
                    // Clearing the agreement flag makes the next read of `ServiceLevelAgreement`
                    // load the agreement for the newly assigned linker's `SLAID`.
                    ServiceLevelAgreement_CACHED = false;
                    _SLALinker.SomethingChanged = true;
                    // The name passed is the running accessor's method name, `set_SLALinker`, not
                    // the property name that `nameof` gives in the other setters.
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Resets both flags together, so the next agreement read first reloads the linker and then
        /// the agreement for its `SLAID`.
        /// </summary>
        public void DeCache()
        {
            SLALinker_CACHED = false;
            ServiceLevelAgreement_CACHED = false;
        }

        [ObjectTree("SLA", "", ObjectTreeAttribute.ePurpose.Office365Event | 
                               ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                               ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TServiceLevelAgreement ServiceLevelAgreement
        {
            get
            {
                // Reading `SLALinker` here loads the linker if needed. When the linker is null,
                // nothing is cached and the previous field value, possibly null, is returned. The
                // agreement is read with archived records included.
                if (!ServiceLevelAgreement_CACHED && this.SLALinker != null)
                {
                    _ServiceLevelAggreement = new TServiceLevelAgreement(this.SLALinker.SLAID, eReadOptions.Archived);
                    ServiceLevelAgreement_CACHED = true;
                }

                return _ServiceLevelAggreement;
            }

        }

        public bool RemoteCustomerIsolationAllow(int companyID)
        {
            // Access is allowed only when the given company ID equals this company's `ID`.
            return companyID == this.ID;
        }

        public bool RemoteSiteIsolationAllow(IEnumerable<int> siteGroupings)
        {
            // A null grouping set or a null address list denies access.
            if (siteGroupings == null || Addresses == null)
                return false;

            // True when any given grouping equals any address's `Grouping`. For {3, 5} against
            // addresses grouped {5, 9}, the shared 5 gives true. An empty set gives false.
            return siteGroupings.Intersect(Addresses.Select(a => a.Grouping)).Any();
        }

        [Obsolete("Now using - Garrora.Settings.Certification.ELLATRA.AccountNumber")]
        public TClassificationLink ELLATRAAccountNumberClassification
        {
            get
            {
                // Finds the link by internal identifier. If none exists and the classification is
                // defined with a positive ID, a new link is made for this company. If the
                // classification is missing or its ID is 0 or less, nothing is cached and the
                // lookup repeats on every read.
                if (!ELLATRAAccountNumber_CACHED && ClassificationContainer != null)
                {
                    TClassificationLink link = ClassificationContainer.Classifications.Find(c => c.Classification.InternalIdentifier == "ELLATRA_ACCOUNT_NUMBER");
                    if (link != null)
                    {
                        ELLATRAAccountNumber_CACHED = true;
                        _ELLATRAAccountNumberClassification = link;
                    } 
                    else
                    {
                        // Unlike the ELLATRA lookups below, the new link made here is not added to
                        // the container, so it is held only by this property.
                        int? classificationID = TClassification.GetID("ELLATRA_ACCOUNT_NUMBER");
                        if (classificationID != null && classificationID > 0)
                        {
                            link = new TClassificationLink(this.ID, eClassificationTableName.Company, (int)classificationID, true);
                            ELLATRAAccountNumber_CACHED = true;
                            _ELLATRAAccountNumberClassification = link;
                        }
                    }
                }
                return _ELLATRAAccountNumberClassification;
            }
        }

        [Obsolete]
        public string ELLATRAAccountNumber
        {
            get
            {
                // Returns an empty string when no link exists or can be made.
                return ELLATRAAccountNumberClassification != null ? ELLATRAAccountNumberClassification.UserValueAsText : "";
            }
            set
            {
                // The old value given to the check is the backing link object, not its text. If
                // the getter has never run, that object is still null.
                if (propertyChangeChecks(this, _ELLATRAAccountNumberClassification, value, nameof(ELLATRAAccountNumber)))
                {
                    if (ELLATRAAccountNumberClassification != null)
                        ELLATRAAccountNumberClassification.UserValue = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Uses the same lookup-or-create steps, but a newly made link is added to
        /// `ClassificationContainer.Classifications`. Later `Find` calls on the container therefore
        /// return that link, and other code working through the container sees it.
        /// </summary>
        public TClassificationLink ELLATRAEnrolmentNumberClassification
        {
            get
            {
                if (!ELLATRAEnrolmentNumber_CACHED && ClassificationContainer != null)
                {
                    TClassificationLink link = ClassificationContainer.Classifications.Find(c => c.Classification.InternalIdentifier == "ELLATRA_ENROLMENT_NUMBER");
                    if (link != null)
                    {
                        ELLATRAEnrolmentNumber_CACHED = true;
                        _ELLATRAEnrolmentNumberClassification = link;
                    }
                    else
                    {
                        int? classificationID = TClassification.GetID("ELLATRA_ENROLMENT_NUMBER");
                        if (classificationID != null && classificationID > 0)
                        {
                            link = new TClassificationLink(this.ID, eClassificationTableName.Company, (int)classificationID, true);
                            ELLATRAEnrolmentNumber_CACHED = true;
                            _ELLATRAEnrolmentNumberClassification = link;
                            ClassificationContainer.Classifications.Add(link);
                        }
                    }
                }
                return _ELLATRAEnrolmentNumberClassification;
            }
        }

        /// <summary>
        /// The getter returns an empty string when no link exists or can be created.
        /// </summary>
        public string ELLATRAEnrolmentNumber
        {
            get
            {
                return ELLATRAEnrolmentNumberClassification != null ? ELLATRAEnrolmentNumberClassification.UserValueAsText : "";
            }
            set
            {
                // The null test below reads the property, which runs the lookup-or-create step. A
                // value can therefore be written to a link created during this assignment.
                if (propertyChangeChecks(this, _ELLATRAEnrolmentNumberClassification, value, nameof(ELLATRAEnrolmentNumber)))
                {
                    if (ELLATRAEnrolmentNumberClassification != null)
                        ELLATRAEnrolmentNumberClassification.UserValue = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Follows the enrolment number's pattern for the branch number identifier, including
        /// adding a newly created link to the container.
        /// </summary>
        public TClassificationLink ELLATRABranchNumberClassification
        {
            get
            {
                if (!ELLATRABranchNumber_CACHED && ClassificationContainer != null)
                {
                    TClassificationLink link = ClassificationContainer.Classifications.Find(c => c.Classification.InternalIdentifier == "ELLATRA_BRANCH_NUMBER");
                    if (link != null)
                    {
                        ELLATRABranchNumber_CACHED = true;
                        _ELLATRABranchNumberClassification = link;
                    }
                    else
                    {
                        int? classificationID = TClassification.GetID("ELLATRA_BRANCH_NUMBER");
                        if (classificationID != null && classificationID > 0)
                        {
                            link = new TClassificationLink(this.ID,eClassificationTableName.Company, (int)classificationID, true );
                            ELLATRABranchNumber_CACHED = true;
                            _ELLATRABranchNumberClassification = link;
                            ClassificationContainer.Classifications.Add(link);
                        }
                    }
                }
                return _ELLATRABranchNumberClassification;
            }
        }

        public string ELLATRABranchNumber
        {
            get
            {
                return ELLATRABranchNumberClassification != null ? ELLATRABranchNumberClassification.UserValueAsText : "";
            }
            set
            {
                // As with the enrolment number, the backing link object is the old value for the
                // check, and the property read that follows may create the link.
                if (propertyChangeChecks(this, _ELLATRABranchNumberClassification, value, nameof(ELLATRABranchNumber)))
                {
                    if (ELLATRABranchNumberClassification != null)
                        ELLATRABranchNumberClassification.UserValue = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Follows the enrolment number's pattern for the registration number identifier. A newly
        /// made link is added to the container, and a missing classification is retried on every
        /// read.
        /// </summary>
        public TClassificationLink ELLATRARegistrationNumberClassification
        {
            get
            {
                if (!ELLATRARegistrationNumber_CACHED && ClassificationContainer != null)
                {
                    TClassificationLink link = ClassificationContainer.Classifications.Find(c => c.Classification.InternalIdentifier == "ELLATRA_REGISTRATION_NUMBER");
                    if (link != null)
                    {
                        ELLATRARegistrationNumber_CACHED = true;
                        _ELLATRARegistrationNumberClassification = link;
                    }
                    else
                    {
                        int? classificationID = TClassification.GetID("ELLATRA_REGISTRATION_NUMBER");
                        if (classificationID != null && classificationID > 0)
                        {
                            link = new TClassificationLink(this.ID, eClassificationTableName.Company, (int)classificationID, true);
                            ELLATRARegistrationNumber_CACHED = true;
                            _ELLATRARegistrationNumberClassification = link;
                            ClassificationContainer.Classifications.Add(link);
                        }
                    }
                }
                return _ELLATRARegistrationNumberClassification;
            }
        }

        public string ELLATRARegistrationNumber
        {
            get
            {
                return ELLATRARegistrationNumberClassification != null ? ELLATRARegistrationNumberClassification.UserValueAsText : "";
            }
            set
            {
                // The assigned text goes to the link's `UserValue`. If no link can be found or
                // made, only the change notification runs.
                if (propertyChangeChecks(this, _ELLATRARegistrationNumberClassification, value, nameof(ELLATRARegistrationNumber)))
                {
                    if (ELLATRARegistrationNumberClassification != null)
                        ELLATRARegistrationNumberClassification.UserValue = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Uses the same lookup-or-create pattern as the ELLATRA links, keyed on the installer
        /// customer-type identifier. A created link joins the container.
        /// </summary>
        public TClassificationLink CustomerType_Installer_Classification
        {
            get
            {
                if (!CustomerType_Installer_Classifications_CACHED && ClassificationContainer != null)
                {
                    TClassificationLink link = ClassificationContainer.Classifications.Find(c => c.Classification.InternalIdentifier == "CUSTOMERTYPE_INSTALLER");
                    if (link != null)
                    {
                        CustomerType_Installer_Classifications_CACHED = true;
                        _CustomerType_Installer_Classifications = link;
                    }
                    else
                    {
                        int? classificationID = TClassification.GetID("CUSTOMERTYPE_INSTALLER");
                        if (classificationID != null && classificationID > 0)
                        {
                            link = new TClassificationLink(this.ID, eClassificationTableName.Company, (int)classificationID, true);
                            CustomerType_Installer_Classifications_CACHED = true;
                            _CustomerType_Installer_Classifications = link;
                            ClassificationContainer.Classifications.Add(link);
                        }
                    }
                }
                return _CustomerType_Installer_Classifications;
            }
        }

        public bool CustomerType_Installer
        {
            get
            {
                // Reads the link's yes/no value. An unset value (null) counts as false, as does a
                // missing link.
                if (CustomerType_Installer_Classification != null)
                    return CustomerType_Installer_Classification.UserValueYesNo.GetValueOrDefault();

                return false;
            }
            set
            {
                if (propertyChangeChecks(this, _CustomerType_Installer_Classifications, value, nameof(CustomerType_Installer)))
                {
                    // The boolean is written to the link's `UserValue`, matching the designer
                    // setter.
                    if (CustomerType_Installer_Classification != null)
                        CustomerType_Installer_Classification.UserValue = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Uses the same lookup-or-create pattern, keyed on the designer customer-type identifier.
        /// A created link is added to the container.
        /// </summary>
        public TClassificationLink CustomerType_Designer_Classification
        {
            get
            {
                if (!CustomerType_Designer_Classifications_CACHED && ClassificationContainer != null)
                {
                    TClassificationLink link = ClassificationContainer.Classifications.Find(c => c.Classification.InternalIdentifier == "CUSTOMERTYPE_DESIGNER");
                    if (link != null)
                    {
                        CustomerType_Designer_Classifications_CACHED = true;
                        _CustomerType_Designer_Classifications = link;
                    }
                    else
                    {
                        int? classificationID = TClassification.GetID("CUSTOMERTYPE_DESIGNER");
                        if (classificationID != null && classificationID > 0)
                        {
                            link = new TClassificationLink(this.ID, eClassificationTableName.Company, (int)classificationID, true);
                            CustomerType_Designer_Classifications_CACHED = true;
                            _CustomerType_Designer_Classifications = link;
                            ClassificationContainer.Classifications.Add(link);
                        }
                    }
                }
                return _CustomerType_Designer_Classifications;
            }
        }

        public bool CustomerType_Designer
        {
            get
            {
                // False when there is no link or when its yes/no value is unset.
                if (CustomerType_Designer_Classification != null)
                    return CustomerType_Designer_Classification.UserValueYesNo.GetValueOrDefault();

                return false;
            }
            set
            {
                if (propertyChangeChecks(this, _CustomerType_Designer_Classifications, value, nameof(CustomerType_Designer)))
                {
                    if (CustomerType_Designer_Classification != null)
                        CustomerType_Designer_Classification.UserValue = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        /// <summary>
        /// Uses the same lookup-or-create pattern, keyed on the subcontractor customer-type
        /// identifier. A created link is added to the container.
        /// </summary>
        public TClassificationLink CustomerType_SubContractor_Classification
        {
            get
            {
                if (!CustomerType_SubContractor_Classifications_CACHED && ClassificationContainer != null)
                {
                    TClassificationLink link = ClassificationContainer.Classifications.Find(c => c.Classification.InternalIdentifier == "CUSTOMERTYPE_SUBCONTRACTOR");
                    if (link != null)
                    {
                        CustomerType_SubContractor_Classifications_CACHED = true;
                        _CustomerType_SubContractor_Classifications = link;
                    }
                    else
                    {
                        int? classificationID = TClassification.GetID("CUSTOMERTYPE_SUBCONTRACTOR");
                        if (classificationID != null && classificationID > 0)
                        {
                            link = new TClassificationLink(this.ID, eClassificationTableName.Company, (int)classificationID, true);
                            CustomerType_SubContractor_Classifications_CACHED = true;
                            _CustomerType_SubContractor_Classifications = link;
                            ClassificationContainer.Classifications.Add(link);
                        }
                    }
                }
                return _CustomerType_SubContractor_Classifications;
            }
        }

        public bool CustomerType_SubContractor
        {
            get
            {
                // False when there is no link or when its yes/no value is unset.
                if (CustomerType_SubContractor_Classification != null)
                    return CustomerType_SubContractor_Classification.UserValueYesNo.GetValueOrDefault();

                return false;
            }
            set
            {
                if (propertyChangeChecks(this, _CustomerType_SubContractor_Classifications, value, nameof(CustomerType_SubContractor)))
                {
                    // This setter writes `UserValueYesNo` directly, where the installer and
                    // designer setters write `UserValue`.
                    if (CustomerType_SubContractor_Classification != null)
                        CustomerType_SubContractor_Classification.UserValueYesNo = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
    }
}
