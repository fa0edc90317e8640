/*
 * Adds the DRC invoice print template for the invoice table unless one described exactly as
 * "Invoice DRC" is already in the list. The comparison is exact and case-sensitive.
 */
using System.Collections.Generic;
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class DRCInvoiceTemplate : DataVersionChange
    {
        public override string ChangeHash { get { return "02a01561-baa2-43fb-8f81-2fce02fdaec5"; } }
        public override string FriendlyDescription { get { return "Adding Invoice DRC print template"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        public override DataVersionChangeRunResult Run()
        {
            // The template does not exist: add it:
            List<TPrintTemplate> templates = TPrintTemplate.GetList();
            // Exists scans the whole template list, so an empty list leads straight to the insert.
            if (!templates.Exists(o => o.Description == "Invoice DRC"))
            {
                TPrintTemplate.InsertSpecificTemplate("Invoice_20DRC", TInvoice.DatabaseTableName, false);
            }

            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
