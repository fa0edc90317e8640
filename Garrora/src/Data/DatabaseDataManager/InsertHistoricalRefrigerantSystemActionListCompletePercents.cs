/*
 * Run loads every refrigerant system, works out the completion percentage of its action lists with
 * TActionList.CalcCompletePercent, and writes that value into the system's
 * ActionListsCompleteStored column with direct SQL. Systems with no action lists, or whose result
 * is null or zero, are left untouched. Any exception ends the loop and reports Error. Updates
 * already executed are not undone by this code.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Data.DatabaseDataManager
{
    public class InsertHistoricalRefrigerantSystemActionListCompletePercents : DataVersionChange
    {
        public override string ChangeHash
        {
            get
            {
                return "c3136376-4b58-4553-ae74-ac366d51b75c";
            }
        }

        public override string FriendlyDescription
        {
            get
            {
                return "Updating historical Refrigerant System Action List complete percents";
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
            try
            {
                List<TRefrigerentSystem> lstRefSys = TRefrigerentSystem.GetList();
                foreach (TRefrigerentSystem refSys in lstRefSys)
                {
                    List<TActionList> lstActionLists = refSys.ActionLists;
                    // Systems without action lists skip the calculation entirely.
                    if (lstActionLists.Count > 0)
                    {
                        int? actionListsCompleteStored = TActionList.CalcCompletePercent(lstActionLists);
                        // This is a lifted nullable comparison: null > 0 is false, so a null
                        // result is skipped just like 0. For example, 40 writes 40, while 0 or
                        // null writes nothing.
                        if (actionListsCompleteStored > 0)
                        {
                            // The int percentage and the ID are placed into the statement as text
                            // by String.Format.
                            Sql.Execute(String.Format("UPDATE {0} SET ActionListsCompleteStored = {1} WHERE ID={2};", TRefrigerentSystem.DatabaseTableName, actionListsCompleteStored, refSys.ID));
                        }
                    }
                }  

                return new DataVersionChangeRunResult { Result = DataVersionChangeRunResult.eResult.OK };
            }
            catch 
            {                     
                return new DataVersionChangeRunResult { Result = DataVersionChangeRunResult.eResult.Error };
            }           
        }     
    }
}
