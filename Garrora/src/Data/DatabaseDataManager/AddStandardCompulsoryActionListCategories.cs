
/*
 * Run creates one read-only top-level classification and adds two default child entries beneath
 * it. A key violation thrown by any of the three inserts is swallowed and the run still reports
 * OK. Any other exception reports Error.
 */
namespace Garrora.Data.DatabaseDataManager
{
    public class AddStandardCompulsoryActionListCategories : DataVersionChange
    {
        public override string ChangeHash
        {
            get
            {
                return "cceaf7f6-7e68-49a4-b14f-f3de146abaf8";
            }
        }

        public override string FriendlyDescription
        {
            get
            {
                return "Adding standard Compulsory Action List categories.";
            }
        }

        public override bool RunAgainstNewDatabases
        {
            get
            {
                //you might want to set this to true if its doing something in table data
                return true;
            }
        }

        public override DataVersionChangeRunResult Run()
        {
            try
            {
                // The id returned here becomes the parent of both entries below. If this insert
                // throws a key violation, the two child inserts are skipped and the result is
                // still OK.
                int parent = TClassification.InsertReadOnlyDefaultItem("Compulsory Action List type", 0, eClassificationType.Single, true);
                TClassification.InsertDefaultItem("Risk Assessment", parent);
                TClassification.InsertDefaultItem("Health and Safety Check", parent);              
            }
            catch (Core.Exceptions.GarroraKeyViolation)
            {
            }
            catch
            {
                // Reached for any exception other than a key violation.
                return new DataVersionChangeRunResult { Result = DataVersionChangeRunResult.eResult.Error };
            }
            return new DataVersionChangeRunResult { Result = DataVersionChangeRunResult.eResult.OK };             
        }
    }
}
