
/*
 * Defines the contact table's schema by binding the base to TContact and listing nullable columns.
 * These cover personal details, employment and holiday settings, working hours and days, pay rules
 * and anonymisation. IsUsedBySync reports true. No constraint or index is overridden, so the base
 * class's versions apply.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Contact : TableSchemaBase
    {
        /// <summary>
        /// Returns true unconditionally, so contacts are included wherever the sync flag is
        /// checked.
        /// </summary>
        public override bool IsUsedBySync { get { return true; } }
        public Contact() : base(typeof(TContact)) { }


        /// <summary>
        /// Returns a new array on each read, with the rows in the order the pairs are written here.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                // WorkStartTime, WorkEndTime, LunchStartTime and LunchEndTime are stored as
                // datetime rather than a time type, so each value carries a date part as well. The
                // seven WorksMonday to WorksSunday bits give one flag for each weekday.
                // HolidayEntitlement is decimal(18,2), so a half-day figure such as 12.5 fits
                // exactly. HolidayPeriodStartDay is an int, but HolidayPeriodStartMonth is text of
                // up to 50 characters. LineManagerID, DepartmentID and ContactTypeClassificationID
                // are int columns.
                return new string[,]
                {
                    { "[Salutation]", "[nvarchar](20) NULL" },
                    { "[FirstName]", "[nvarchar](100) NULL" },
                    { "[Surname]", "[nvarchar](100) NULL" },
                    { "[MiddleName]", "[nvarchar](255) NULL" },
                    { "[Position]", "[nvarchar](100) NULL" },
                    { "[Engineer]", "[bit] NULL" },
                    { "[NoLongerEmployed]", "[bit] NULL" },
                    { "[Commissioned]", "[bit] NULL" },
                    { "[AccountManager]", "[bit] NULL" },
                    { "[DOB]", "[datetime] NULL" },
                    { "[StartDate]", "[datetime] NULL" },
                    { "[TrialEnd]", "[datetime] NULL" },
                    { "[EndDate]", "[datetime] NULL" },
                    { "[HolidayEntitlement]", "[decimal](18,2) NULL" },
                    { "[HolidayIncPublic]", "[bit] NULL" },
                    { "[HolidayPeriodStartDay]", "[int] NULL" },
                    { "[HolidayPeriodStartMonth]", "[nvarchar](50) NULL" },
                    { "[EmergencyContact]", "[nvarchar](255) NULL" },
                    { "[EmergencyContactTelNumber]", "[nvarchar](255) NULL" },
                    { "[PassportNo]", "[nvarchar](100) NULL" },
                    { "[PassortExpiryDate]", "[datetime] NULL" },
                    { "[LineManagerID]", "[int] NULL" },
                    { "[DepartmentID]", "[int] NULL" },
                    { "[ContactItemDisplaySerialization]", "[nvarchar](255) NULL" },
                    { "[TravelAtWorkRates]", "[bit] NULL" },
                    { "[NINumber]", "[nvarchar](50) NULL" },
                    { "[PayRollRef]", "[nvarchar](50) NULL" },
                    { "[SchedularColour]", "[int] NULL" },
                    { "[SalesNominalCode2]", "[nvarchar](8) NULL" },
                    { "[ScheduleDisplayOrder]", "[int] NULL" },
                    { "[Sage200_CC]", "[nvarchar](10) NULL" },
                    { "[Sage200_Dept]", "[nvarchar](10) NULL" },
                    { "[WorkStartTime]", "[datetime] NULL" },
                    { "[WorkEndTime]", "[datetime] NULL" },
                    { "[LunchStartTime]", "[datetime] NULL" },
                    { "[LunchEndTime]", "[datetime] NULL" },
                    { "[WorksMonday]", "[bit] NULL" },
                    { "[WorksTuesday]", "[bit] NULL" },
                    { "[WorksWednesday]", "[bit] NULL" },
                    { "[WorksThursday]", "[bit] NULL" },
                    { "[WorksFriday]", "[bit] NULL" },
                    { "[WorksSaturday]", "[bit] NULL" },
                    { "[WorksSunday]", "[bit] NULL" },
                    { "[PaidLunch]", "[bit] NULL" },
                    { "[PaidAbsentAuthorised]", "[bit] NULL" },
                    { "[PaidAbsentUnauthorised]", "[bit] NULL" },
                    { "[PaidHoliday]", "[bit] NULL" },
                    { "[PaidJobs]", "[bit] NULL" },
                    { "[PaidJobTravelTime]", "[bit] NULL" },
                    { "[PaidBankHoliday]", "[bit] NULL" },
                    { "[NotifyOnSignatureUse]", "[bit] NULL" },
                    { "[NotifyOnSignatureUseTrasportation]", "[nvarchar](25) NULL" },
                    { "[SyncToSkynetByDefault]", "[bit] NULL" },
                    { "[HubspotID]", "[bit] NULL" },
                    { "[Anonymised]", "[bit] NULL" },
                    { "[AnonymisedDate]", "[datetime] NULL" },
                    { "[ContactTypeClassificationID]", "[int] NULL" }
                };
            }
        }
    }

    
}
