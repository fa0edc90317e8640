/*
 * Declares the task table bound to TTask, listing nullable columns with their SQL types.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Task : TableSchemaBase
    {
        public Task()
            : base(typeof(TTask))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // Subject allows only 50 characters, against 200 for Title columns elsewhere.
                // Description carries the {HTML} token instead of a bracketed type.
                return new string[,] {
                    { "[ContactID]",  "[int] NULL" }, 
                    { "[Subject]",  "[nvarchar](50) NULL" }, 
                    { "[StartDate]",  "[datetime] NULL" }, 
                    { "[DueDate]",  "[datetime] NULL" }, 
                    { "[StatusClassificationID]",  "[int] NULL" }, 
                    { "[PriorityClassificationID]",  "[int] NULL" }, 
                    { "[Complete]",  "[bit] NULL" }, 
                    { "[OwnerID]",  "[int] NULL" }, 
                    { "[Description]",  "{HTML}" },
                    { "[Private]", "[bit] NULL" },
                    { "[DateCompleted]",  "[datetime] NULL" }
                };
            }
        }
    }
}
