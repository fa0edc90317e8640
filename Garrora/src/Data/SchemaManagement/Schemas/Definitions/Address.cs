/*
 * Describes the address table for TAddress: its columns, a replacement SQL Server base index, two
 * more indexes and a true IsUsedBySync flag. Every member builds new lists or arrays on each call,
 * so a caller that edits a result does not change what the next call returns.
 */
using static Garrora.Data.Sql;
using Core;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Address : TableSchemaBase
    {

        public override bool IsUsedBySync => true;

        public Address() : base(typeof(TAddress))
        {

        }

        /// <summary>
        /// ForeignTable leads the key list, and ForeignID and Postcode go in the second list. The
        /// table argument is StrippedTableName, or an empty string when that is null, where the
        /// other indexes here pass DatabaseTable.
        /// </summary>
        protected override List<IndexInfo> GetSQLServerBaseIndexes()
        {
            return new List<IndexInfo>()
            {
                new IndexInfo("BASE_Index", "ForeignTable, MainAddress, Archived, Deleted, __Draft, Queued", "ForeignID, Postcode", StrippedTableName??"", new List<string>() { "dbd6df9c-3f24-4d03-acca-a3f75330894c" })
            };
        }

        /// <summary>
        /// Returns the same two indexes for every dbType.
        /// </summary>
        public override List<IndexInfo> GetExtraIndexes(eDatabaseType dbType)
        {
            return new List<IndexInfo>()
            {
                new IndexInfo("AddressIndexForeign", "ForeignID, ForeignTable", "", DatabaseTable, new List<string>() { "a1e8707a-8f61-4a02-bd97-6a7c7be85823" }),
                new IndexInfo("AddressIndex", "Grouping", "", DatabaseTable, new List<string>() { "a6d76aae-ffe0-4901-a0c5-446c85cd5a76" })
            };
        }

		/// <summary>
		/// In Lat_Decimal and Lng_Decimal, decimal(18,14) leaves four digits before the point.
		/// Values therefore reach plus or minus 9999.99999999999999, which is enough for a
		/// longitude of 180.
		/// </summary>
		public override string[,] Columns => new string[,]
		{
				{ "[ForeignID]", "[int] NULL" },
				{ "[ForeignTable]", "[nvarchar](50) NULL" },
				{ "[SiteNo]", "[int] NULL" },
				{ "[MainAddress]", "[bit] NULL" },
				{ "[InvoiceAddress]", "[bit] NULL" },
				{ "[InvoiceCompanyID]", "[int] NULL" },
				{ "[Description]", "[nvarchar](200) NULL" },
				{ "[Line1]", "[nvarchar](100) NULL" },
				{ "[Line2]", "[nvarchar](100) NULL" },
				{ "[Line3]", "[nvarchar](100) NULL" },
				{ "[Town]", "[nvarchar](100) NULL" },
				{ "[County]", "[nvarchar](100) NULL" },
				{ "[Lat]", "[nvarchar](100) NULL" },
				{ "[Lng]", "[nvarchar](100) NULL" },
				{ "[Lat_Decimal]", "[decimal](18,14) NULL" },
				{ "[Lng_Decimal]", "[decimal](18,14) NULL" },
				{ "[LatLngLastModified]", "[datetime] NULL" },
				{ "[Postcode]", "[nvarchar](100) NULL" },
				{ "[CountryCode]", "[nvarchar](3) NULL" },
				{ "[AddressText]", "[nvarchar](255) NULL" },
				{ "[Reference]", "[nvarchar](255) NULL" },
				{ "[ContactItemDisplaySerialization]", "[nvarchar](255) NULL" },
				{ "[QBCustomerListID]", "[nvarchar](50) NULL" },
				{ "[QBSupplierListID]", "[nvarchar](50) NULL" },
				{ "[PrivateStaffAddress]", "[bit] NULL" },
				{ "[Anonymised]", "[bit] NULL" },
				{ "[AnonymisedDate]", "[datetime] NULL" },
		};
    }
}
