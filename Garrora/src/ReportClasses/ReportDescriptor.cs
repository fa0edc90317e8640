/*
 * Describes one report: the types that supply its searchable fields, run its search and form its
 * result rows, plus its text, category, privilege and flags. The Type properties are skipped by
 * XML serialization, while the string properties carry each type's assembly-qualified name and
 * resolve it back with Type.GetType on set, so a descriptor can be saved and reloaded.
 * HasGraphSupport is worked out from the result type's interfaces the first time it is read, then
 * cached. SupportedByRemoteFlavour decides from the result type alone whether a remote flavour may
 * run the report.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Data.X.Amalgamation.Search;
using System.Xml.Serialization;

namespace Garrora.ReportClasses
{
    [Serializable]
    public class ReportDescriptor
    {

        #region Private Fields

        private Type _ResultObjectType;
        private Type _SearchableFieldClass;
        private Type _SearchClass;

        /// <summary>
        /// Stays null when the shorter constructor is used, so readers must allow for a missing
        /// list.
        /// </summary>
        public List<XASearchEngineBase.eObjectTypes> XA_ObjectTypes;

        private string _Description;
        private string _DisplayDescription;
        private string _Category;

        /// <summary>
        /// Public fields like this one and the two flags below go through XML serialization without
        /// wrapper properties.
        /// </summary>
        public TConst.ePriv Priv;
        public bool AvailableForNewReports;

        public bool IsCsvExportReport;

        #endregion

        #region Public Properties

        [XmlIgnore]
        public Type ResultObjectType
        {
            get { return _ResultObjectType; }
            set { _ResultObjectType = value; }
        }

        [XmlIgnore]
        public Type SearchableFieldClass
        {
            get { return _SearchableFieldClass; }
            set { _SearchableFieldClass = value; }
        }

        [XmlIgnore]
        public Type SearchClass
        {
            get { return _SearchClass; }
            set { _SearchClass = value; }
        }

        /// <summary>
        /// Null means not yet computed. Once set, the value is never refreshed, so changing
        /// ResultObjectType afterwards does not change the answer.
        /// </summary>
        private bool? _HasGraphSupport = null;
        [XmlIgnore]
        public bool HasGraphSupport
        {
            get
            {
                if (_HasGraphSupport == null)
                {
                    _HasGraphSupport = false;

                    // Needs ResultObjectType to be set. GetInterfaces also returns interfaces
                    // inherited from base types, so a subclass of a chart-capable result type
                    // counts too.
                    foreach (Type face in this.ResultObjectType.GetInterfaces())
                    {
                        if (face == typeof(Garrora.Interfaces.IChartSupport))
                            _HasGraphSupport = true;
                    }
                }

                return _HasGraphSupport.Value;
            }
        }

        [XmlIgnore]
        public int HasGraphSupport_ImageIndex
        {
            // An image index for a list view: 0 when the result type supports charts, 1 when it
            // does not.
            get { return (this.HasGraphSupport ? 0 : 1); }
        }

        public string sResultObjectType
        {
            // The getter needs ResultObjectType to be set. The name includes the assembly, so
            // Type.GetType can find it again on load.
            get { return this.ResultObjectType.AssemblyQualifiedName; }
            // Type.GetType returns null for a name it cannot resolve, so a stale or moved type
            // name leaves ResultObjectType null rather than failing here.
            set { _sResultObjectType = value; _ResultObjectType = value == null ? null : Type.GetType(value); }
        }

        public string sSearchableFieldClass
        {
            get { return this.SearchableFieldClass.AssemblyQualifiedName; }
            set { _sSearchableFieldClass = value; _SearchableFieldClass = value == null ? null : Type.GetType(value); }
        }

        public string sSearchClass
        {
            get { return this.SearchClass.AssemblyQualifiedName; }
            set { _sSearchClass = value; _SearchClass = value == null ? null : Type.GetType(value); }
        }
        private string _sResultObjectType;
        private string _sSearchableFieldClass;
        private string _sSearchClass;

        private bool _showGreyed;
        /// <summary>
        /// There is no setter, so XmlSerializer does not write this value, and a reloaded
        /// descriptor reports false.
        /// </summary>
        public bool ShowGreyed
        {
            get { return _showGreyed; }
        }

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }

        public string DisplayDescription
        {
            get { return _DisplayDescription; }
            set { _DisplayDescription = value; }
        }

        public string Category
        {
            get { return _Category; }
            set { _Category = value; ;
            }
        }


        #endregion

        #region Constructors

        /// <summary>
        /// Forwards with no object-type list, so XA_ObjectTypes ends up null.
        /// </summary>
        public ReportDescriptor(bool availablefornewreports, string description, string category, Type searchableFieldClass, Type resultObjectType, Type searchClass, TConst.ePriv priv, bool showGreyed = false)
            : this(availablefornewreports, description, category, searchableFieldClass, resultObjectType, searchClass, null, priv, showGreyed)
        {
            
        }

        public ReportDescriptor(bool availablefornewreports, string description, string category, Type searchableFieldClass, Type resultObjectType, Type searchClass, List<XASearchEngineBase.eObjectTypes> xaBaseObjectTypes, TConst.ePriv priv, bool showGreyed = false)
        {

            Priv = priv;
            AvailableForNewReports = availablefornewreports;

            // The display text keeps any ".PRIORITY." marker, while Description has it removed;
            // for example "Jobs.PRIORITY." shows as-is but is described as "Jobs". The description
            // must not be null, because Replace is called on it.
            this._DisplayDescription = description;
            this._Description = description.Replace(".PRIORITY.", "");
            this._Category = category;
            this._SearchableFieldClass = searchableFieldClass;
            this._ResultObjectType = resultObjectType;
            this._SearchClass = searchClass;
            this.XA_ObjectTypes = xaBaseObjectTypes;
            this._showGreyed = showGreyed;
        }

        /// <summary>
        /// Needed so XmlSerializer can create an instance before it fills the public members.
        /// </summary>
        public ReportDescriptor()
        {

        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Returns true only when the flavour accepts this report's result type. IsSubclassOf is
        /// strict, so a result type that is exactly one of the base classes never matches.
        /// </summary>
        public bool SupportedByRemoteFlavour(Core.eMinorFlavour minorFlavour)
        {
            if (minorFlavour == Core.eMinorFlavour.RemoteShellExtension)
                //no reports supported for the remote shell extension legacy
                return false;
            else if (minorFlavour == Core.eMinorFlavour.RemoteWeb || minorFlavour == Core.eMinorFlavour.RemoteMobile)
            {
                // For web and mobile, any type derived from one of the three base classes
                // qualifies. Any other type falls through to the final false.
                if (this.ResultObjectType.IsSubclassOf(typeof(XGenericSummaryReportBase)))
                {
                    //all summary reports support by default
                    return true;
                }

                if (this.ResultObjectType.IsSubclassOf(typeof(Data.X.XBase)))
                {
                    return true;
                }

                if (this.ResultObjectType.IsSubclassOf(typeof(Data.X.Amalgamation.XABase)))
                {
                    return true;
                }
            }

            else if (minorFlavour == Core.eMinorFlavour.RemoteSoap)
            {
                // SOAP clients get no reports at all.
                return false;
            }
            else if (minorFlavour == Core.eMinorFlavour.RemoteApi || minorFlavour == Core.eMinorFlavour.MobileApi)
            {
                // The API flavours allow only an exact list of result types. For example, a
                // summary report type derived from XGenericSummaryReportBase that is not listed
                // returns true for RemoteWeb but false here.
                if (this.ResultObjectType.IsSubclassOf(typeof(XGenericSummaryReportBase)))
                {
                    //The remote API only supports certain summary reports...
                    if (this.ResultObjectType == typeof(XGenericSummaryReport<Data.X.XJob>))
                        return true;
                    if (this.ResultObjectType == typeof(XGenericSummaryReport<Data.X.XInvoice>))
                        return true;
                    if (this.ResultObjectType == typeof(XGenericSummaryReport<Data.X.XCredit>))
                        return true;
                    if (this.ResultObjectType == typeof(XGenericSummaryReport<Data.X.XSalesOrder>))
                        return true;
                    if (this.ResultObjectType == typeof(XGenericSummaryReport<Data.X.XServiceLevelAgreementInstance>))
                        return true;
                    if (this.ResultObjectType == typeof(XGenericSummaryReport<Data.X.XServiceLevelAgreementInstanceProject>))
                        return true;
                    if (this.ResultObjectType == typeof(XGenericSummaryReport<Data.X.XQuote>))
                        return true;
                    if (this.ResultObjectType == typeof(XGenericSummaryReport<Data.X.XEquipment>))
                        return true;
                    if (this.ResultObjectType == typeof(XGenericSummaryReport<Data.X.Amalgamation.XAInvoiceCredit>))
                        return true;
                    
                }
                else if (this.ResultObjectType.IsSubclassOf(typeof(Data.X.XBase)))
                {
                    //The remote API only supports certain classes...
                    if (this.ResultObjectType == typeof(Data.X.XJob))
                        return true;
                    if (this.ResultObjectType == typeof(Data.X.XInvoice))
                        return true;
                    if (this.ResultObjectType == typeof(Data.X.XCredit))
                        return true;
                    if (this.ResultObjectType == typeof(Data.X.XSalesOrder))
                        return true;
                    if (this.ResultObjectType == typeof(Data.X.XQuote))
                        return true;
                    if (this.ResultObjectType == typeof(Data.X.XServiceLevelAgreementInstance))
                        return true;
                    if (this.ResultObjectType == typeof(Data.X.XServiceLevelAgreementInstanceProject))
                        return true;
                    if (this.ResultObjectType == typeof(Data.X.XRefrigerentSystem))
                        return true;
                    if (this.ResultObjectType == typeof(Data.X.XRefrigerentAllocation))
                        return true;
                    if (this.ResultObjectType == typeof(Data.X.XEquipment))
                        return true;
                }
                else if (this.ResultObjectType.IsSubclassOf(typeof(Data.X.Amalgamation.XABase)))
                {
                    //The remote API only supports certain classes...
                    if (this.ResultObjectType == typeof(Data.X.Amalgamation.XAInvoiceCredit))
                        return true;
                }

                // Reached by API result types that are not in any of the lists above.
                return false;
            }
            // Reached by web or mobile result types that derive from none of the base classes, and
            // by every flavour not named above.
            return false;

        }

        #endregion
    }
}
