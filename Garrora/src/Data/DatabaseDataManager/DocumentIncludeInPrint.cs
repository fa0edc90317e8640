
/*
 * Run sets IncludeInPrint on every document row with one unconditional update and reports OK. It
 * is not flagged to run against new databases.
 */
namespace Garrora.Data.DatabaseDataManager
{
    public class DocumentIncludeInPrint : DataVersionChange
    {
        
        public override bool RunAgainstNewDatabases
        {
            get
            {                
                return false;
            }
        }

        public override string ChangeHash
        {
            get
            {                
                return "3dc79d1d-ca98-4446-a450-9d435c1d2aed";
            }
        }

        public override string FriendlyDescription
        {
            get
            {
                return "Include images in printed documents";
            }
        }

        public override DataVersionChangeRunResult Run()
        {
            // {true} is a token that Sql.Format expands, alongside {0}, which takes the table
            // name.
            Sql.Execute(Sql.Format("update {0} set IncludeInPrint = {true}", TDocument.DatabaseTableName));
            return new DataVersionChangeRunResult { Result = DataVersionChangeRunResult.eResult.OK };
        }
    }
}
