/*
 * Holds only a fixed refusal message, which the constructor puts in OutputMessage, saying a
 * database cannot be anonymized in release mode; no anonymizing step runs.
 */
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
        public class Anonymize
        {   
            public string OutputMessage;

            public Anonymize()
            {
                OutputMessage = "You cannot anonymize a database in release mode";
            }           
        }
    }
}
