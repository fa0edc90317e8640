/*
 * Builds a fixed help text in OutputMessage about the SQL transaction isolation setting, which the
 * text says is changed only in config.xml, and appends the level currently in the context; nothing
 * here changes it.
 */
using System;
using System.Windows.Forms;
using Garrora.Data;
using Garrora.Printing;
using System.Data.SqlClient;
using Garrora.Controls.Schedule.Core;
using System.Security.Cryptography;
using System.Management;

namespace Garrora.Utilities
{
    public partial class Shell
    {
        public class DeadLockMode
        {
            public string OutputMessage;
            
            public DeadLockMode(string[] commands)
            {
                Help();
            }

            private bool Help()
            {
                OutputMessage += "Sets the default SQL isolation mode.  This effects *every* SQL statment Garrora sends to SQL." + Environment.NewLine; 
                OutputMessage += "This is only configurable by editing the config.xml file." + Environment.NewLine;
                OutputMessage += Environment.NewLine;
                // Read from TContext.Current when the object is built, so the text shows the level
                // in effect at that moment.
                OutputMessage += "Current mode is: " + TContext.Current.DbConfig.TransactionIsolationLevel.ToString() + Environment.NewLine;
                return true;
            }
        }
    }
}
