/*
 * Declares the service incident table bound to TServiceIncident and lists each column beside its
 * SQL type through Columns. Every typed column is nullable, and Description carries the {HTML}
 * token instead of a bracketed type.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ServiceIncident : TableSchemaBase
    {
        public ServiceIncident()
            : base(typeof(TServiceIncident))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // A fresh array is built on each get. The trailing comma after the last row is
                // legal C# and adds no extra row.
                return new string[,] { 
                    { "[CompanyID]",  "[int] NULL" },
                    { "[AddressGrouping]", "[int] NULL"},
                    { "[CallerName]",  "[nvarchar](255) NULL" }, 
                    { "[CallerContactTelephone]",  "[nvarchar](200) NULL" }, 
                    { "[CallerID]", "[int] NULL" },
                    { "[VisitDate]", "[datetime] NULL" },
                    { "[CompleteDate]", "[datetime] NULL" },
                    { "[Complete]", "[bit] NULL" },
                    { "[CallDate]", "[datetime] NULL" },
                    { "[LeadEngineerID]", "[int] NULL" },
                    { "[CategoryClassificationID]", "[int] NULL" },
                    { "[FaultTypeClassificationID]", "[int] NULL" },
                    { "[Description]", "{HTML}" },
                    { "[IncidentID]", "[int] NULL" },
                    { "[IncidentNumber]", "[int] NULL" }, 
                    { "[StatusClassificationID]", "[int] NULL" },
                    { "[IsTemplate]", "[bit] NULL" },
                    { "[PriorityClassificationID]", "[int] NULL" },
                    { "[Title]", "[nvarchar](200) NULL" },
                    { "[CustReference]", "[nvarchar](200) NULL" },
                };
            }
        }
    }
}
