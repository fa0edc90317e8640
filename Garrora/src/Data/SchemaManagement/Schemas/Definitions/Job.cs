/*
 * Defines the TJob table: its column list, a constraint over JobNumber and TemplateGUID, a
 * replacement SQL Server base index and an extra date index. The constraint and each index carry a
 * single GUID string in their list argument.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
	using Core;

	/// <summary>
	/// NB !!!!!!!!!!
	/// You must delete the version NOT THE WHOLE TABLE
	/// Because it can throw a sql timeout failure !! 
	/// </summary>
	public class Job : TableSchemaBase
	{
		/// <summary>
		/// A constant true; among these schema classes, only Job overrides IsUsedBySync.
		/// </summary>
		public override bool IsUsedBySync
		{
			get
			{
				return true;
			}
		}

		public Job() : base(typeof(TJob))
		{
		}

		public override Sql.IndexInfo Constraint
		{
			get
			{
				// JobNumber is the only NOT NULL column in Columns, while TemplateGUID is a
				// nullable nvarchar(100). The C_JobNumber pair is built on DatabaseTable.
				return new Sql.IndexInfo("C_JobNumber", "[JobNumber], [TemplateGUID]", "",
					DatabaseTable, new List<string> { "a76db7d6-984f-4f57-824a-6560533c82ce" });
			}
		}

		protected override List<Sql.IndexInfo> GetSQLServerBaseIndexes()
		{
			// BASE_Index starts with CompanyID, StartDate and EndDate, then adds IsTemplate and
			// the Archived, Deleted, __Draft and Queued columns that Columns does not list. It
			// uses StrippedTableName, or an empty string when that is null, where the other
			// indexes use DatabaseTable.
			return new List<Sql.IndexInfo>
			{
				new Sql.IndexInfo("BASE_Index", "CompanyID, StartDate, EndDate, IsTemplate, Archived, Deleted, __Draft, Queued", "", StrippedTableName??"",
					new List<string> { "af0a17f8-a9d7-49e9-8b41-e69fb7002a91" })
			};
		}

		public override List<Sql.IndexInfo> GetExtraIndexes(eDatabaseType dbType)
		{
			// StartDateEndDateIndex is returned for every dbType. Its column list holds the flag
			// columns, and its third argument, empty in BASE_Index and the constraint, carries
			// StartDate and EndDate.
			return new List<Sql.IndexInfo>
			{
				new Sql.IndexInfo("StartDateEndDateIndex", "Archived, Deleted, __Draft, IsTemplate, Queued", "StartDate, EndDate",
					DatabaseTable, new List<string> { "9d2f4303-9ecf-43d4-a2fb-208459d9e567" })
			};
		}

		/// <summary>
		/// Rebuilt on each get, so every caller receives a fresh array.
		/// </summary>
		public override string[,] Columns
		{
			get
			{
				// Each entry pairs a bracketed column name with its SQL type text. Money amounts
				// use decimal(18,2), while ExchangeRate and the NotRounded tax amounts use
				// decimal(22,6) to keep six places: a CarriageTaxAmountNotRounded of 1.234567
				// keeps every digit, whereas CarriageTaxAmount holds only two decimals.
				// Description, ActualWorkDone, WorkToBeDone_Template and Notes_Template use the
				// {HTML} token as their type text instead of a bracketed SQL type. Only JobNumber
				// is NOT NULL, so every insert must supply it.
				return new string[,] {
					{ "[CompanyID]",                                           "[int] NULL" },
					{ "[LocationAddressID]",                                   "[int] NULL" },
					{ "[InvoiceCompanyID]",                                    "[int] NULL" },
					{ "[LocationCompanyID]",                                   "[int] NULL" },
					{ "[Total]",                                               "[decimal](18,2) NULL" },
					{ "[Callout]",                                             "[decimal](18,2) NULL" },
					{ "[Carriage]",                                            "[decimal](18,2) NULL" },
					{ "[JobNumber]",                                           "[int] NOT NULL" },
					{ "[Prefix]",                                              "[nvarchar](50) NULL" },
					{ "[Title]",                                               "[nvarchar](200) NULL" },
					{ "[Description]",                                         "{HTML}" },
					{ "[ActualWorkDone]",                                      "{HTML}" },
					{ "[OverrideEquipmentActionListLinks]",                    "[bit] NULL" },
					{ "[StartDate]",                                           "[datetime] NULL" },
					{ "[EndDate]",                                             "[datetime] NULL" },
					{ "[AllDay]",                                              "[bit] NULL" },
					{ "[CallDate]",                                            "[datetime] NULL" },
					{ "[OrderRef]",                                            "[nvarchar](200) NULL" },
					{ "[JobRef]",                                              "[nvarchar](200) NULL" },
					{ "[Complete]",                                            "[bit] NULL" },
					{ "[CompleteDate]",                                        "[datetime] NULL" },
					{ "[CurrencyID]",                                          "[int] NULL" },
					{ "[ExchangeRate]",                                        "[decimal](22,6) NULL" },
					{ "[ExchangeRateDate]",                                    "[datetime] NULL" },
					{ "[StatusClassificationID]",							   "[int] NULL" },
					{ "[FaultCodeClassificationID]",						   "[int] NULL" },
					{ "[CategoryClassificationID]",						       "[int] NULL" },
					{ "[CarriageTaxCodeID]",                                   "[int] NULL" },
					{ "[CarriageTaxRate]",                                     "[decimal](18,2) NULL" },
					{ "[CarriageTaxAmount]",                                   "[decimal](18,2) NULL" },
					{ "[CarriageTaxAmountNotRounded]",                         "[decimal](22,6) NULL" },
					{ "[CalloutTaxCodeID]",                                    "[int] NULL" },
					{ "[CalloutTaxRate]",                                      "[decimal](18,2) NULL" },
					{ "[CalloutTaxAmount]",                                    "[decimal](18,2) NULL" },
					{ "[CalloutTaxAmountNotRounded]",                          "[decimal](22,6) NULL" },
					{ "[TravelAtWorkRates]",                                   "[bit] NULL" },
					{ "[IsSLATriggered]",                                      "[bit] NULL" },
					{ "[IsTemplate]",                                          "[bit] NULL" },
					{ "[TemplateGUID]",                                        "[nvarchar](100) NULL" },
					{ "[RoundItemTax]",                                        "[bit] NULL" },
					{ "[Cost]",                                                "[decimal](18,2) NULL" },
					{ "[CreatedByContactID]",                                  "[int] NULL" },
					{ "[ActionListsCompleteStored]",                           "[int] NULL" },
					{ "[WorkToBeDone_Template]",                               "{HTML}" },
					{ "[Notes_Template]",                                      "{HTML}" },
					{ "[AutoAllocateStock]",                                   "[bit] NULL" },
					{ "[NewLocationAddressID]",                                "[int] NULL" },
					{ "[ResponsibleContactID]",                                "[int] NULL" },
					{ "[v3Address]",                                           "[nvarchar](255) NULL" },
					{ "[IsChargeable]",                                        "[bit] NULL" },
					{ "[GroupedView]",                                         "[bit] NULL" },
					{ "[Cost_INVALIDATED]",                                    "[bit] NULL" },
					{ "[AutoDespatch]",                                        "[bit] NULL" },
					{ "[AddressContactID]",                                   "[int] NULL" },
					{ "[VehicleID]",                                       "[int] NULL" },
					{ "[CreatedFromDocumentID]",                               "[int] NULL" },
					{ "[CompulsoryActionListsMustBeCompletedInOrderInRemote]", "[bit] NULL" },
					{ "[TemplatePrintTemplateID]",                             "[int] NULL" }
				};
			}
		}
	}
}
