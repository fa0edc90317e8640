/*
 * Maps a link row that ties a contract ID to an address grouping and exposes the joined address as
 * display strings. LoadDataSpecific copies the two columns from a reader, and BuildResultSpecific
 * fills Address from the join. Each string property returns an empty string when no address was
 * joined.
 */
using Garrora.Search;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
    public class XContractAddressLink : XBase
    {
        /// <summary>
        /// Table name comes from the metadata registered for TContractAddressLink.
        /// </summary>
        protected override string GetDatabaseTableName => TConst.ObjectMetadata[typeof(TContractAddressLink)].DatabaseTable;

        public override TSearch GetSearchObject()
        {
            return new TContractaddressLinksearch();
        }

        #region FIELDS

        [XField("ContractID")]
        public int ContractID { get; private set; }
        [XField("AddressGrouping")]
        public int AddressGrouping { get; private set; }
        #endregion

        #region FOREIGNKEYS

        /// <summary>
        /// A left join matching the address's Grouping to AddressGrouping and its CurrentVersion to
        /// a literal true. With no matching row Address stays null, which the getters below handle.
        /// </summary>
        [XForeignKey("Address", "Grouping|CurrentVersion", "AddressGrouping|#LITERAL_BOOL#{true}", eXReadOption.Active, eXJoinType.LEFT, "")]
        public XAddress Address { get; private set; }

        #endregion

        #region DEPENDENCIES

        /// <summary>
        /// The dependency list names the Address fields this text is built from.
        /// AddressSingleLineIncDesc adds Description and passes true as the second ToString
        /// argument.
        /// </summary>
        [XPropertyDependency("Address", new string[] {
            "Line1",
            "Line2",
            "Line3",
            "Town",
            "County",
            "Postcode",
            "CountryCode",
            "Country"
        })]
        public string AddressSingleLine
        {
            get
            {
                if (Address != null)
                {
                    return Address.ToString(eAddressFormat.SingleLine, false, true);
                }
                return "";
            }
        }

        [XPropertyDependency("Address", new string[] {
            "Description",
            "Line1",
            "Line2",
            "Line3",
            "Town",
            "County",
            "Postcode",
            "CountryCode",
            "Country"
        })]
        public string AddressSingleLineIncDesc
        {
            get
            {
                if (Address != null)
                {
                    return Address.ToString(eAddressFormat.SingleLine, true, true);
                }
                return "";
            }
        }

        [XPropertyDependency("Address", new string[] {
            "Description"
        })]
        public string AddressDescription
        {
            get
            {
                if (Address != null)
                {
                    return Address.Description;
                }
                return "";
            }
        }

        #endregion

        /// <summary>
        /// Fills Address through ReadSingleton under the "Address" name used by the foreign key
        /// above.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            ReadSingleton<XContractAddressLink, XAddress>(path, stuff, "Address", true);
        }

        /// <summary>
        /// Only the two columns declared here are copied; any other field name is ignored.
        /// XAssignValue receives the current value and the reader cell at the field's ordinal.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "ContractID":
                        ContractID = XAssignValue(ContractID, dr[fi.Ordinal]);
                        break;
                    case "AddressGrouping":
                        AddressGrouping = XAssignValue(AddressGrouping, dr[fi.Ordinal]);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
