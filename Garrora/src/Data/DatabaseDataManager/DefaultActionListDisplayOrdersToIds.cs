
/*
 * Run sets every action list's DisplayOrder equal to its ID in a single update, so existing lists
 * sort in ascending ID order, and then reports OK.
 */
namespace Garrora.Data.DatabaseDataManager
{
    public class DefaultActionListDisplayOrdersToIds : DataVersionChange
    {
        public override string ChangeHash
        {
            get
            {
                return "25ffd32c-3e7c-4edc-a0d2-4fedafcb08fe";
            }
        }

        public override string FriendlyDescription
        {
            get
            {
                return "Setting up ordered Action Lists";
            }
        }

        public override bool RunAgainstNewDatabases
        {
            get
            {
                //you might want to set this to true if its doing something in table data
                return false;
            }
        }

        public override DataVersionChangeRunResult Run()
        {          
           // IDs are unique, so each row gets a distinct order. For example, IDs 3, 7 and 12
           // become orders 3, 7 and 12, gaps included. Every row is updated, whatever its state.
           Sql.Execute("UPDATE " + TActionList.DatabaseTableName + " SET DisplayOrder = ID;");
           return new DataVersionChangeRunResult { Result = DataVersionChangeRunResult.eResult.OK };             
        }
    }
}
