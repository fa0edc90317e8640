/*
 * Runs the SQLSERVER shell command, which reports or changes a few SQL Server settings for the
 * connected database. The constructor lower-cases the arguments and picks at most one handler from
 * the second and third words; anything unmatched falls back to Help. Each handler appends its text
 * to OutputMessage and returns true. OutputMessage starts as null, which string concatenation
 * treats as empty. The ad hoc option is read and written through the shared GetOption and
 * SetOption pair, which take an option by its sp_configure name.
 */
using System;
using Garrora.Data;
using System.Data.SqlClient;

namespace Garrora.Utilities
{
    public partial class Shell
    {
        public class SqlServer
        {
            public string OutputMessage;

            public SqlServer(string[] commands)
            {
                bool processed;
                for (int i = 0; i < commands.Length; i++)
                {
                    commands[i] = commands[i].ToLower();
                }
                processed = false;
                if (commands.Length == 2 && commands[1] == "help") { processed = Help(); }
                if (commands.Length == 2 && commands[1] == "rcs") { processed = GetReadCommitedSnaphot(); }
                if (commands.Length == 2 && commands[1] == "ad_hoc") { processed = OptimizeForAdHocWorkloads(); }
                // A third word other than on or off leaves processed false, so the help text is
                // shown instead.
                if (commands.Length == 3 && commands[1] == "ad_hoc") { if (commands[2] == "on" || commands[2] == "off") { processed = SetOptimizeForAdHocWorkloads(commands[2] == "on"); } }
                if (commands.Length == 2 && commands[1] == "sp_configure") { processed = DisplayAllSPConfigure(); }
                if (!processed) { Help(); }
            }
            
            #region < SQLSERVER | SQLSERVER RCS >
            private bool GetReadCommitedSnaphot()
            {
                // Any result other than 1 or 0, including null, gives the third message.
                int? result = Sql.ExecuteGetFirstValue(Sql.Format("SELECT is_read_committed_snapshot_on FROM sys.databases WHERE name= '{0}'", TContext.Current.DbConfig.DbName));

                this.OutputMessage += Environment.NewLine;
                if (result == 1)
                {
                    OutputMessage += "Read Committed Snapshot is ON" + Environment.NewLine;
                }
                else if  (result == 0)
                {
                    OutputMessage += "Read Committed Snapshot is OFF" + Environment.NewLine;
                }
                else
                {
                    OutputMessage += "Cannot find Read Committed Snapshot setting" + Environment.NewLine;
                }
                OutputMessage += Environment.NewLine;
                OutputMessage += String.Format("To change this, run ALTER DATABASE {0} SET READ_COMMITTED_SNAPSHOT OFF, but you'll have" + Environment.NewLine, TContext.Current.DbConfig.DbName);
                OutputMessage += "to run it from SQL Manager with no users connected." + Environment.NewLine;

                return true;
            }

            private bool DisplayAllSPConfigure()
            {
                string output = "";

                this.OutputMessage += Environment.NewLine;
                // Each returned string holds a row's fields separated by |, which is swapped for a
                // tab so names and values line up in two columns.
                foreach (string str in Sql.ExecuteSQLGetStringList(TContext.Current, "select name, value_in_use from sys.configurations order by name", 2))
                {
                    output += str.Replace("|", "\t") + Environment.NewLine;
                }
                this.OutputMessage += output;
                this.OutputMessage += Environment.NewLine;
                return true;
            }
            private bool GetOption(string optionName)
            {
                this.OutputMessage += Environment.NewLine;

                // A null from GetDBOption is reported as an unreadable setting rather than printed
                // as a value.
                int? currentValue = Garrora.Data.Sql.SqlServer.GetDBOption(optionName);
                if (currentValue == null)
                {
                    this.OutputMessage += String.Format("Cannot read setting for {0}", optionName);
                }
                else
                {
                    this.OutputMessage += String.Format("{0} is set to {1}", optionName, currentValue.ToString());
                }
                this.OutputMessage += Environment.NewLine;
                return true;
            }
            private bool SetOption(string optionName, int value)
            {
                this.OutputMessage += Environment.NewLine;
                
                // SetDBOption reports success as a bool. The method returns true either way, so a
                // failed set still counts as handled and Help is not shown.
                if (Garrora.Data.Sql.SqlServer.SetDBOption(optionName, value))
                {
                    this.OutputMessage += String.Format("Set {0} to {1}", optionName, value);
                }
                else
                {
                    this.OutputMessage += String.Format("Error setting {0} to {1}", optionName, value);
                }
                this.OutputMessage += Environment.NewLine;
                return true;
            }
            #endregion

            #region < SQLSERVER OPTIMIZE FOR AD HOC WORKLOADS >
            private bool OptimizeForAdHocWorkloads()
            {
                // The string must match the sp_configure option name exactly, because GetOption
                // and SetOption pass it on unchanged.
                return GetOption("optimize for ad hoc workloads");
            }
            private bool SetOptimizeForAdHocWorkloads(bool newValue)
            {
                // ON maps to 1 and OFF to 0.
                return SetOption("optimize for ad hoc workloads", (newValue) ? 1 : 0);
            }
            #endregion

            #region < Help >
            private bool Help()
            {
                // As a verbatim literal, the text is appended exactly as laid out here, including
                // its leading line break, so the help starts on a fresh line after any earlier
                // output.
                OutputMessage += @"
Read Committed Snapshot
-----------------------

Don't forget about this.  We had a weird problem in build 188 which we don't fully understand,
(deadlock when doing an UPDATE when a SELECT is still open), but setting this to TRUE fixed it.
So....

SQLSERVER RCS - Displays the current state


Optimize for ad hoc workloads
-----------------------------

The optimize for ad hoc workloads option is used to improve the efficiency of the plan cache for workloads 
that contain many single use ad hoc batches. When this option is set to 1, the Database Engine stores a small 
compiled plan stub in the plan cache when a batch is compiled for the first time, instead of the full 
compiled plan. This helps to relieve memory pressure by not allowing the plan cache to become filled with 
compiled plans that are not reused. 

SQLSERVER AD_HOC - Displays the current state
SQLSERVER AD_HOC [ON | OFF] - Set it

sp_configure
------------

SQLSERVER SP_CONFIGURE - Display all config options

";
                return true;
            }
            #endregion
        }
    }
}
