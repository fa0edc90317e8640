
/*
 * Run copies every row's MessageBody into MessageBody_HTML across the communication template table
 * in one update, then reports OK. It is not flagged to run against new databases.
 */
namespace Garrora.Data.DatabaseDataManager
{
    public class CommunicationTemplateHTMLFields : DataVersionChange
    {
        #region Properties

        public override string ChangeHash
        {
            get
            {
                return "ce5399b0-fc6a-4b2f-855e-4c3ed34afcdf";
            }
        }

        public override string FriendlyDescription
        {
            get
            {
                return "Converting Communication Template HTML Fields";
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
        #endregion

        public override DataVersionChangeRunResult Run()
        {
            // There is no WHERE clause, so any MessageBody_HTML value already present is
            // overwritten. Exceptions from Execute are not caught here and pass to the caller.
            Sql.Execute(Sql.Format("Update {0} Set MessageBody_HTML = MessageBody",TCommunicationTemplate.DatabaseTableName));
            return new DataVersionChangeRunResult { Result = DataVersionChangeRunResult.eResult.OK };
        }       
    }
}
