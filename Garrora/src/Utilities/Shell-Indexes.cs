/*
 * Handles the INDEX shell command, which creates or drops one fixed index across the tables of
 * TBase-derived types. The constructor lower-cases the arguments in the caller's own array,
 * ignores the first one and dispatches on the second and third. Anything unrecognised, including
 * an index name other than BASE, falls back to the help text. BaseIndex walks
 * TConst.ObjectMetadata and, for each qualifying table, either drops or builds the BASE index,
 * leaving the outcome in OutputMessage.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Utilities
{
    public partial class Shell
    {
        public class Indexes
        {
            public string OutputMessage = "";

            public Indexes(string[] commands)
            {
                bool processed;
                for (int i = 0; i < commands.Length; i++)
                {
                    commands[i] = commands[i].ToLower();
                }
                processed = false;
                // commands[0] is the command word itself and is never checked. An explicit help
                // request sets processed, so the help text is not appended a second time.
                if (commands.Length == 2 && commands[1] == "help") { processed = Help(); }
                if (commands.Length == 3 && commands[1] == "create") { processed = CreateIndex(commands[2]); }
                if (commands.Length == 3 && commands[1] == "drop") { processed = DropIndex(commands[2]); }

                if (!processed) { Help(); }
            }

            #region < INDEXES | INDEXES CREATE | INDEXES DROP >
            private bool CreateIndex(string indexName)
            {
                // Arguments arrive lower-cased, so the upper-cased comparison matches base in any
                // casing. Any other name returns false, and the constructor then shows help.
                if (indexName.ToUpper() == "BASE") { return BaseIndex(false); }
                return false;   
            }
            private bool DropIndex(string indexName)
            {
                if (indexName.ToUpper() == "BASE") { return BaseIndex(true); }
                return false;
            }
            private bool BaseIndex(bool drop)
            {
                foreach (KeyValuePair<Type, TConst.ObjectDescription> item in TConst.ObjectMetadata)
                {
                    // Only types whose immediate base class is TBase qualify; a type that reaches
                    // TBase through another class is skipped.
                    if (item.Key.BaseType == typeof(TBase))
                    {
                        // These seven types are excluded, so their tables never get a BASE index.
                        if (item.Key != typeof(TTEMPLATE) && item.Key != typeof(TEmpty) && item.Key != typeof(TAudit) && item.Key != typeof(TAuditSQL) &&  item.Key != typeof(TSchemaVersion) &&  item.Key != typeof(TLock) && item.Key != typeof(TLicence))
                        {
                            if (drop)
                            {
                                // For a table recorded as [Document], this gives
                                // [Document].IX_Document_BASE_Index; the brackets are stripped
                                // only from the part after the dot.
                                string indexName = item.Value.DatabaseTable + ".IX_" + item.Value.DatabaseTable.Replace("[", "").Replace("]", "") + "_BASE_Index";
                                // Errors are swallowed, so a table that lacks the index does not
                                // stop the loop over the remaining tables.
                                try
                                {
                                    Sql.Execute("drop index " + indexName);
                                }
                                catch { }

                                // OutputMessage is overwritten on every qualifying table, so it
                                // only shows that at least one was reached; if none qualifies it
                                // keeps its earlier value and the method still returns true.
                                OutputMessage = "Done";
                            }
                            else
                            {
                                // The index covers these four columns, passed to BuildIndexSQL in
                                // this order with BASE_Index as the name part.
                                string[] terms = { "[Archived]", "[Deleted]", "[__Draft]", "[Queued]" };

                                Sql.Execute(TSQLBuild.BuildIndexSQL(item.Value.DatabaseTable, "BASE_Index", terms), false);
                                OutputMessage = "Done.  Please note that the indexes take a while to populate so may not offer any immediate benefit.";
                            }
                        }
                    }
                }
                return true;
            }
            private bool Help()
            {
                OutputMessage += System.Environment.NewLine;
                OutputMessage += "INDEX CREATE BASE : Create base level indexes" + System.Environment.NewLine;
                OutputMessage += "INDEX DROP BASE :  Drop base level indexes" + System.Environment.NewLine;
                OutputMessage += System.Environment.NewLine;
                return true;
            }
            #endregion
        }
    }

}
