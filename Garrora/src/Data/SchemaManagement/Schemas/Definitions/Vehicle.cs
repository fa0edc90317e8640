/*
 * Declares the vehicle table bound to TVehicle, with 60 nullable columns, a constraint on
 * Registration, and IsUsedBySync reported as true. The columns cover identity and specification,
 * purchase, tax, insurance and servicing details, and sale or retirement. Four parallel reminder
 * groups cover MOT, insurance, tax and service.
 */
using System;
using System.Collections.Generic;
using static Garrora.Data.Sql;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Vehicle : TableSchemaBase
    {

        /// <summary>
        /// A constant true for every Vehicle instance; UserPriv and UserSetting override it the
        /// same way.
        /// </summary>
        public override bool IsUsedBySync => true;

        /// <summary>
        /// Only the entity type is passed on, and the constructor sets nothing else.
        /// </summary>
        public Vehicle() : base(typeof(TVehicle))
        {
        }

        /// <summary>
        /// C_VEHICLE covers only [Registration], so renaming that column means changing both this
        /// string and the Columns row.
        /// </summary>
        public override IndexInfo Constraint => new IndexInfo("C_VEHICLE", "[Registration]", "",
            this.DatabaseTable, new List<String>() { "1fea53f2-621b-4132-b08a-8f3b75679d1d" });

        /// <summary>
        /// Each reminder group uses six columns under its prefix: MOTDue, EnableMOTReminder,
        /// MOTReminderDays, MOTReminderTime, MOTReminderStartDateTime and
        /// MOTUserObjectInterestLinkContainerID. Insurance, Tax and Service follow the same
        /// pattern, and the four container IDs are the last rows of the 60. EngineCapacity and CO2
        /// are stored as text, and PurchaseCost, P11dValue and SoldValue use decimal(18,2).
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[ContactID]" ,"[int] NULL"},
					{ "[Registration]" ,"[nvarchar](100) NULL"},
					{ "[FirstRegistrationDate]" ,"[datetime] NULL"},
					{ "[Make]" ,"[nvarchar](100) NULL"},
					{ "[Model]" ,"[nvarchar](100) NULL"},
					{ "[VehicleTypeClassificationID]" ,"[int] NULL"},
					{ "[FuelTypeClassificationID]" ,"[int] NULL"},
					{ "[Doors]" ,"[int] NULL"},
					{ "[PurchaseTypeClassificationID]" ,"[int] NULL"},
					{ "[PurchaseMileage]" ,"[int] NULL"},
					{ "[PurchaseDate]" ,"[datetime] NULL"},
					{ "[PurchaseCost]" ,"[decimal](18,2) NULL"},
					{ "[P11dValue]" ,"[decimal](18,2) NULL"},
					{ "[DocumentRef]" ,"[nvarchar](100) NULL"},
					{ "[Colour]" ,"[nvarchar](100) NULL"},
					{ "[TyreDetails]" ,"[nvarchar](255) NULL"},
					{ "[TaxClass]" ,"[nvarchar](50) NULL"},
					{ "[TaxPeriod]" ,"[int] NULL"},
					{ "[LastTaxDate]" ,"[datetime] NULL"},
					{ "[AssetNo]" ,"[nvarchar](100) NULL"},
					{ "[EngineCapacity]" ,"[nvarchar](100) NULL"},
					{ "[EngineNumber]" ,"[nvarchar](100) NULL"},
					{ "[VIN]" ,"[nvarchar](100) NULL"},
					{ "[CO2]" ,"[nvarchar](100) NULL"},
					{ "[KeyNo]" ,"[nvarchar](100) NULL"},
					{ "[RadioCode]" ,"[nvarchar](100) NULL"},
					{ "[MOTDue]" ,"[datetime] NULL"},
					{ "[InsuranceDue]" ,"[datetime] NULL"},
					{ "[TaxDue]" ,"[datetime] NULL"},
					{ "[ServiceDue]" ,"[datetime] NULL"},
					{ "[InsurancePeriod]" ,"[int] NULL"},
					{ "[LastInsuranceRenewal]" ,"[datetime] NULL"},
					{ "[NextServiceMileage]" ,"[int] NULL"},
					{ "[MechWarrantyExpires]" ,"[datetime] NULL"},
					{ "[BodyWarrantyExpires]" ,"[datetime] NULL"},
					{ "[Sold]" ,"[bit] NULL"},
					{ "[SoldDate]" ,"[datetime] NULL"},
					{ "[SoldValue]" ,"[decimal](18,2) NULL"},
					{ "[RetiredOrScrapped]" ,"[bit] NULL"},
					{ "[RetiredScrappedDate]" ,"[datetime] NULL"},
					{ "[EnableMOTReminder]" , "[bit] NULL"},
					{ "[EnableInsuranceReminder]" , "[bit] NULL"},
					{ "[EnableTaxReminder]" , "[bit] NULL"},
					{ "[EnableServiceReminder]" , "[bit] NULL"},
					{ "[MOTReminderDays]" , "[int] NULL"},
					{ "[InsuranceReminderDays]" , "[int] NULL"},
					{ "[TaxReminderDays]" , "[int] NULL"},
					{ "[ServiceReminderDays]" , "[int] NULL"},
					{ "[MOTReminderTime]" , "[datetime] NULL"},
					{ "[InsuranceReminderTime]" , "[datetime] NULL"},
					{ "[TaxReminderTime]" , "[datetime] NULL"},
					{ "[ServiceReminderTime]" , "[datetime] NULL"},
					{ "[MOTReminderStartDateTime]" , "[datetime] NULL"},
					{ "[InsuranceReminderStartDateTime]" , "[datetime] NULL"},
					{ "[TaxReminderStartDateTime]" , "[datetime] NULL"},
					{ "[ServiceReminderStartDateTime]" , "[datetime] NULL"},
					{ "[MOTUserObjectInterestLinkContainerID]" , "[int] NULL"},
					{ "[InsuranceUserObjectInterestLinkContainerID]" , "[int] NULL"},
					{ "[TaxUserObjectInterestLinkContainerID]" , "[int] NULL"},
					{ "[ServiceUserObjectInterestLinkContainerID]" , "[int] NULL"}
                };
    }
}
