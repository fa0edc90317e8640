/*
 * Adds the DRC credit note print template for the credit table unless one described exactly as
 * "Credit Note DRC" is already in the list. The comparison is exact and case-sensitive.
 */
using System.Collections.Generic;
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class DRCCreditNoteTemplate : DataVersionChange
    {
        public override string ChangeHash { get { return "5879dc10-f722-40c2-908a-8f6768b0e021"; } }
        public override string FriendlyDescription { get { return "Adding DRC Credit Note template"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        public override DataVersionChangeRunResult Run()
        {
            // The template does not exist: add it:
            List<TPrintTemplate> templates = TPrintTemplate.GetList();
            // Exists scans the whole template list, so an empty list leads straight to the insert.
            if (!templates.Exists(o => o.Description == "Credit Note DRC"))
            {
                TPrintTemplate.InsertSpecificTemplate("Credit_20Note_20DRC", TCredit.DatabaseTableName, false);
            }

            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
