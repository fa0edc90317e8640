/*
 * Customer price list rows are exposed to the X reporting layer. LoadDataSpecific copies the
 * reader columns named in its switch into private-set properties. The flavour enums are not
 * stored: their getters parse the loaded strings again on every read. Searches for this report go
 * through GalbeZoCustomerPriceListSearch.
 */
using System;
using System.Collections.Generic;
using Garrora.Search;
using Core;

namespace Garrora.Data.X
{
    /// <summary>
    /// Report object over customer price lists; the table name comes from the
    /// GalbeZoCustomerPriceList metadata.
    /// </summary>
    public class XGarroraCustomerPriceList : XBase
    {
        #region Properties

        protected override string GetDatabaseTableName
        {
            get
            {
                // The lookup runs on every read of the property, so the name always follows the
                // current metadata entry for that type.
                return TConst.ObjectMetadata[typeof(GalbeZoCustomerPriceList)].DatabaseTable;
            }
        }

        /// <summary>
        /// The XField name must match a case label in LoadDataSpecific. If one is renamed without
        /// the other, the property keeps its default value.
        /// </summary>
        [GarroraReportOptions(true, false, "Garrora4CustomerID")]
        [XField("Garrora4CustomerID")]
        [XGroupable()]
        public int Garrora4CustomerID { get; private set; }

        /// <summary>
        /// The flavours are reported and grouped by their raw strings. The enum forms are used only
        /// through the dependent getters below.
        /// </summary>
        [GarroraReportOptions(true, false, "Major Flavour")]
        [XField("MajorFlavour")]
        [XGroupable()]
        public string MajorFlavourString { get; private set; }

        [GarroraReportOptions(true, false, "Minor Flavour")]
        [XField("MinorFlavour")]
        [XGroupable()]
        public string MinorFlavourString { get; private set; }

        /// <summary>
        /// MajorFlavour depends on MajorFlavourString so it is refreshed when the string changes.
        /// </summary>
        [XPropertyDependency("this", new string[] { "MajorFlavourString" })]
        public eMajorFlavour MajorFlavour
        {
            get
            {
                eMajorFlavour eMF = (eMajorFlavour)0;
                // A null or unknown string fails the parse and leaves the value as
                // (eMajorFlavour)0.
                Enum.TryParse(MajorFlavourString, out eMF);
                return eMF;
            }
        }

        [XPropertyDependency("this", new string[] { "MinorFlavourString" })]
        public eMinorFlavour MinorFlavour
        {
            get
            {
                eMinorFlavour eMF = (eMinorFlavour)0;
                // Same fallback: an unparsable string gives (eMinorFlavour)0.
                Enum.TryParse(MinorFlavourString, out eMF);
                return eMF;
            }
        }

        [GarroraReportOptions(true, false, "Base Price")]
        [XField("BasePrice")]
        public decimal BasePrice { get; private set; }

        [GarroraReportOptions(true, false, "Secondary Base Price")]
        [XField("SecondaryBasePrice")]
        public decimal SecondaryBasePrice { get; private set; }
        #endregion

        /// <summary>
        /// A new search object is built on every call. No state is shared between callers.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new GalbeZoCustomerPriceListSearch();
        }

        /// <summary>
        /// Flavours load as strings and are only turned into enums by the getters.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Only fields that XBase does not handle itself reach this loop. A field name with no
            // matching case is skipped, and its property stays unchanged.
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "Garrora4CustomerID":
                        Garrora4CustomerID = XAssignValue(Garrora4CustomerID, dr[fi.Ordinal]);
                        break;

                    case "MajorFlavour":
                        MajorFlavourString = XAssignValue(MajorFlavourString, dr[fi.Ordinal]);
                        break;

                    case "MinorFlavour":
                        MinorFlavourString = XAssignValue(MinorFlavourString, dr[fi.Ordinal]);
                        break;

                    case "BasePrice":
                        BasePrice = XAssignValue(BasePrice, dr[fi.Ordinal]);
                        break;

                    case "SecondaryBasePrice":
                        SecondaryBasePrice = XAssignValue(SecondaryBasePrice, dr[fi.Ordinal]);
                        break;

                }
            }
        }

        /// <summary>
        /// This type adds nothing of its own when a result is built.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }
    }
}
