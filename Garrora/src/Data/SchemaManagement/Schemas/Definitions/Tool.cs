/*
 * Declares the tool table bound to TTool, listing nullable columns with their SQL types. Rows
 * attach to another record through ForeignID and ForeignTable.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Tool : TableSchemaBase
    {
        public Tool()
            : base(typeof(TTool))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // Warranty, calibration and next service follow one pattern. Each has an
                // Enable...Reminders bit, a ...ReminderDays int, ...ReminderTime and
                // ...ReminderStart datetimes, and a ...UserObjectInterestLinkContainerID int.
                // Keeping that pattern for another reminder kind means adding all five columns.
                // RemindAllUsers is a single bit shared by all three.
                return new string[,] {
                    { "[ForeignID]",  "[int] NULL" },
                    { "[ForeignTable]",  "[nvarchar](50) NULL" },
                    { "[Description]",  "[nvarchar](255) NULL" },
                    { "[Make]",  "[nvarchar](100) NULL" },
                    { "[Model]",  "[nvarchar](100) NULL" },
                    { "[SerialNo]",  "[nvarchar](100) NULL" },
                    { "[Supplier]",  "[nvarchar](255) NULL" },
                    { "[AssetRef]",  "[nvarchar](255) NULL" }, 
                    { "[NotInUse]", "[bit] NULL" },
                    { "[PurchaseDate]", "[datetime] NULL"},
                    { "[WarrantyDate]", "[datetime] NULL"},
                    { "[IssueDate]", "[datetime] NULL"},
                    { "[ReturnDate]", "[datetime] NULL"},
                    { "[NextService]", "[datetime] NULL"},
                    { "[CallibrationDate]", "[datetime] NULL"},
                    { "[RecurringCalibration]", "[bit] NULL" },
                    { "[EnableWarrantyReminders]", "[bit] NULL" },
                    { "[EnableCalibrationReminders]", "[bit] NULL" },
                    { "[EnableNextServiceReminders]", "[bit] NULL" },
                    { "[RemindAllUsers]", "[bit] NULL" },
                    { "[WarrantyReminderDays]", "[int] NULL"}, 
                    { "[WarrantyReminderTime]", "[datetime] NULL"},
                    { "[WarrantyReminderStart]", "[datetime] NULL"},
                    { "[CalibrationReminderDays]", "[int] NULL"}, 
                    { "[CalibrationReminderTime]", "[datetime] NULL"},
                    { "[CalibrationReminderStart]", "[datetime] NULL"},
                    { "[NextServiceReminderDays]", "[int] NULL"}, 
                    { "[NextServiceReminderTime]", "[datetime] NULL"},
                    { "[NextServiceReminderStart]", "[datetime] NULL"},
                    { "[WarrantyUserObjectInterestLinkContainerID]",  "[int] NULL" },
                    { "[CalibrationUserObjectInterestLinkContainerID]",  "[int] NULL" },
                    { "[NextServiceUserObjectInterestLinkContainerID]",  "[int] NULL" },
                    { "[RecurringService]", "[bit] NULL" },
                    { "[OwnerApp]",  "[int] NULL" },
                    { "[BINRef]",  "[nvarchar](50) NULL" }
                };
            }
        }
    }
}
