/*
 * Maps a product category row to a single read-only Description value. It has no related objects
 * to read, so BuildResultSpecific does nothing, and the table name comes from the metadata
 * registered for TProductCategory.
 */
namespace Garrora.Data.X
{
    using System;
    using System.Data.Common;
    using System.Collections.Generic;

    public class XProductCategory : XBase
    {
        [XField("Description")]
        public string Description { get; private set; }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {            
        }

        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TProductCategory)].DatabaseTable;
            }
        }

        public override Garrora.Search.TSearch GetSearchObject()
        {
            throw new NotImplementedException();
        }

        protected override void LoadDataSpecific(DbDataReader dr, List<XBase.FieldItem> nonXBaseFieldItems)
        {
            // Only the Description column is copied; any other field name falls through the switch
            // and is left alone.
            foreach (var fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "Description":
                        this.Description = XAssignValue(this.Description, dr[fi.Ordinal]);
                        break;
                }
            }
        }
    }
}
