/*
 * Loads an XRefirgerentType row: LoadDataSpecific copies the Description, GWP and Colour columns
 * into read-only properties, and BuildResultSpecific does nothing because the class declares no
 * relations.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
    public class XRefirgerentType : XBase
    {
        #region Get Methods

        protected override string GetDatabaseTableName => TConst.ObjectMetadata[typeof(TRefrigerentType)].DatabaseTable;

        /// <summary>
        /// Unlike XContractVisit, this type supplies a pipe-separated ID field key naming the
        /// RefrigerentType ID column.
        /// </summary>
        public override string GetSearchIDFieldName
        {
            get
            {
                return "ID|(int)|RefrigerentType|ID";
            }
        }

        #endregion

        #region Fields

        [XField("Description")]
        public string Description { get; private set; }

        [XField("GWP")]
        public decimal GWP { get; private set; }

        [XField("Colour")]
        public int Colour { get; private set; }

        #endregion

        #region Build Result

        /// <summary>
        /// Has nothing to fill, because this class declares no XForeignKey properties.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }

        #endregion

        #region Load Data

        /// <summary>
        /// Field names not in the switch reach the empty default and are ignored; each match passes
        /// the current property value together with the reader value at that field's ordinal.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "Description":
                        this.Description = XBase.XAssignValue(this.Description, dr[fi.Ordinal]);
                        break;
                    case "GWP":
                        this.GWP = XBase.XAssignValue(this.GWP, dr[fi.Ordinal]);
                        break;
                    case "Colour":
                        this.Colour = XBase.XAssignValue(this.Colour, dr[fi.Ordinal]);
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion
    }
}
