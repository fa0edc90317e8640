/*
 * Changes the TargetToNumber and TargetToNumber2 columns of PropertyChange to nullable two-place
 * decimals, with one ALTER per column. Only SQL Server and Access are handled; other database
 * types are left as they are and still report OK.
 */
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class PropertyChangeDecimalColumn : DataVersionChange
    {
        public override string ChangeHash { get { return "339099b5-15e7-4086-8a96-c6d3f9810976"; } }
        public override string FriendlyDescription { get { return "Altering property change decimal column"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        public override DataVersionChangeRunResult Run()
        {
            // Both columns become nullable decimal(18,2): up to 16 digits before the point and 2
            // after. On SQL Server 1234.567 is stored as 1234.57. Other database types are not
            // changed.
            if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer)
            {
                // Each ALTER runs as its own statement, so if the second one fails the first
                // column has already been changed.
                Sql.Execute("ALTER TABLE [PropertyChange] ALTER COLUMN [TargetToNumber] [decimal](18,2) NULL");
                Sql.Execute("ALTER TABLE [PropertyChange] ALTER COLUMN [TargetToNumber2] [decimal](18,2) NULL");
            }
            else if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                // Access takes the unbracketed DECIMAL (18,2) spelling of the same type and
                // changes the same two columns in the same order.
                Sql.Execute("ALTER TABLE [PropertyChange] ALTER COLUMN [TargetToNumber] DECIMAL (18,2) NULL");
                Sql.Execute("ALTER TABLE [PropertyChange] ALTER COLUMN [TargetToNumber2] DECIMAL (18,2) NULL");
            }

            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }

}
