/*
 * Declares the staff record table bound to TStaffRecord, listing nullable columns with their SQL
 * types.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
      public class StaffRecord : TableSchemaBase
    {
           public StaffRecord()
               : base(typeof(TStaffRecord))
        {
        }

           public override string[,] Columns
           {
               get
               {
                   // RecordType is nvarchar(20) text kept alongside RecordTypeClassificationID.
                   // Anonymised and AnonymisedDate form a bit and datetime pair.
                   return new string[,] {
                    { "[ContactID]",  "[int] NULL" },
                    { "[RecordDate]",  "[datetime] NULL" }, 
                    { "[RecordType]",  "[nvarchar](20) NULL " },

                    { "[RecordTypeClassificationID]",  "[int] NULL" },
                    { "[Anonymised]", "[bit] NULL"},
                    { "[AnonymisedDate]", "[datetime] NULL"}
                };
               }
           }
    }
}
