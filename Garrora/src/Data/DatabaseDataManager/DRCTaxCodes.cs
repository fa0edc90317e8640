/*
 * Adds tax codes 21 and 26 as DRC codes, each with an ordinary tax rate of 0 and DRC rates of 20
 * and 5 respectively, when the loaded list has no code with that number. Each insert is wrapped so
 * that any failure is swallowed, and the change still reports OK. The list is read once, before
 * both checks.
 */
using System.Collections.Generic;
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class DRCTaxCodes : DataVersionChange
    {
        public override string ChangeHash { get { return "6de1fb03-6de0-4f2d-9068-57458e3c5bca"; } }
        public override string FriendlyDescription { get { return "Adding Domestic Reverse Charge tax codes"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        public override DataVersionChangeRunResult Run()
        {
            List<TTaxCode> codes = TTaxCode.GetList();
            if (!codes.Exists(o => o.Code == 21))
            {
                try
                {
                    // The record is added before its fields are filled and is then saved with
                    // Update. An exception at any point lands in the empty catch below.
                    TTaxCode tc = new TTaxCode();
                    tc.Add();
                    tc.InUse = true;
                    tc.Code = 21;
                    tc.DRC = true;
                    tc.TaxRate = 0.0M;
                    tc.DRCRate = 20.0M;
                    tc.Description = "Domestic Reverse Charge @ 20%";
                    tc.Update();
                }
                catch { /* ignore (this is an INSERT-IGNORE)*/ }
            }
            // This check uses the list read at the start, not one refreshed after code 21 was
            // added.
            if (!codes.Exists(o => o.Code == 26))
            {
                // This is the 5% tax rule - also part of the new 'Domestic Reverse Charge' rules.
                try
                {
                    TTaxCode tc = new TTaxCode();
                    tc.Add();
                    tc.InUse = true;
                    tc.Code = 26; // There's a 'HOLE' in our tax codes for this code
                    tc.DRC = true;
                    tc.TaxRate = 0.0M;
                    tc.DRCRate = 5.0M;
                    tc.Description = "Domestic Reverse Charge @ 5%";
                    tc.Update();
                }
                catch { /* ignore (this is an INSERT-IGNORE)*/ }
            }


            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
