/*
 * Adds the quote print template described as "Quote with equipment", tied to the quote table, when
 * no template in the list has exactly that description. Otherwise it does nothing and still
 * reports OK.
 */
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class QuoteWithEquipmentTemplate : DataVersionChange
    {
        public override string ChangeHash { get { return "5d5d5b21-d785-4dc8-8d7c-f06720f1093c"; } }
        public override string FriendlyDescription { get { return "Adding 'Quote with equipment' print template"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        public override DataVersionChangeRunResult Run()
        {
            // The template does not exist: add it:
            if(TPrintTemplate.GetList().Find(o => o.Description == "Quote with equipment") == null)
            {
                // The insert happens at most once per run, because the lookup above covers the
                // whole list.
                TPrintTemplate.InsertSpecificTemplate("Quote_20with_20equipment", TQuote.DatabaseTableName, false);
            }

            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
