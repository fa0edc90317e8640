/*
 * Declares the customer price list table, bound to the Garrora.Data entity of the same name, with
 * a customer ID, major and minor flavour names and two prices.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Schema definition for customer price lists, bound to Core.GalbeZoCustomerPriceList.
    /// </summary>
    public class GalbeZoCustomerPriceList : TableSchemaBase
    {
        /// <summary>
        /// Returns a fresh empty list on each read.
        /// </summary>
        public override List<eDatabaseTypeRequired> ApplicationTypes => new List<eDatabaseTypeRequired>();

        public GalbeZoCustomerPriceList()
            : base(typeof(Garrora.Data.GalbeZoCustomerPriceList))
        {
        }

        /// <summary>
        /// decimal(18,2) keeps two places after the point and up to 16 digits before it, so 1234.5
        /// is stored as 1234.50.
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[Garrora4CustomerID]" ,"[int] NULL"},
					{ "[MajorFlavour]" ,"[nvarchar](200) NULL"},
					{ "[MinorFlavour]" ,"[nvarchar](200) NULL"},
					{ "[BasePrice]" ,"[decimal](18,2) NULL"},
					{ "[SecondaryBasePrice]" ,"[decimal](18,2) NULL"},
                };
    }
}
