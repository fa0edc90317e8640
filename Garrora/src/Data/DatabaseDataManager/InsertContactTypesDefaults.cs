
/*
 * Run inserts a read-only top-level Contact Type classification with three default children,
 * through the static InsertContactTypes, which other code can also call. Exceptions are not
 * caught, so a failed insert leaves Run by throwing rather than by returning a result.
 */
namespace Garrora.Data.DatabaseDataManager
{
    public class InsertContactTypesDefaults : DataVersionChange
    {
        public override string ChangeHash
        {
            get
            {
                return "4c935645-bb5c-467c-b709-51fa63a361c2";
            }
        }

        public override string FriendlyDescription
        {
            get
            {
                return "your friendly version name (must be USER friendly)";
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
            InsertContactTypes();

            return new DataVersionChangeRunResult { Result = DataVersionChangeRunResult.eResult.OK };
        }

        /// <summary>
        /// The parent id from the first call links all three children. The last argument here is
        /// false, whereas the compulsory action list categories pass true.
        /// </summary>
        public static void InsertContactTypes()
        {
            int parent = TClassification.InsertReadOnlyDefaultItem("Contact Type", 0, eClassificationType.Single, false);
            TClassification.InsertDefaultItem("Security Guard", parent);
            TClassification.InsertDefaultItem("Fire Marshal", parent);
            TClassification.InsertDefaultItem("Facilities Manager", parent);
        }
    }
}
