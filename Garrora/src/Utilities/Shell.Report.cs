/*
 * Turns a REPORT command into a fixed SELECT statement and hands it to the caller's grid delegate.
 * The second word picks the query: "test" reads user names, and "contacts" joins each contact with
 * its contact items, links, company addresses and companies. Any other input, or a null delegate,
 * puts the help text in OutputMessage instead.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Garrora.Data;
using Garrora.Printing;
using System.Data.SqlClient;
using Garrora.Controls.Schedule.Core;
using System.Security.Cryptography;
using System.Management;
using System.Net.Mail;
using System.Net.Mime;


namespace Garrora.Utilities
{
    public partial class Shell
    {
        public class Report
        {
            public string OutputMessage;
            public delegate void dRunSelectQueryInGrid(string sql);

            public Report(string[] commands, dRunSelectQueryInGrid RunSelectQueryInGrid)
            {
                bool completedOk = false;

                // Lowercasing lets "REPORT CONTACTS" match, and it changes the caller's array in
                // place.
                for (int x = 0; x < commands.Length; x++)
                    commands[x] = commands[x].ToLower();

                completedOk = false;
                this.OutputMessage = "";
                string sql = "";

                // Exactly two words are required, so "report contacts all" falls through to help.
                if (commands.Length == 2 && commands[1] == "test")
                    sql = "select username from [user] ";

                if (commands.Length == 2 && commands[1] == "contacts")
                    sql = @"select Company.CompanyName, Contact.FirstName,Contact.Surname, Contact.Position, ContactItem.Value, ContactItem.ContactType , Address.Description, Address.Line1 from Contact
                            left join ContactItem on (ContactItem.ForeignID = Contact.ID and ContactItem.ForeignTable = '[Contact]')
                            left join ContactLink on (contacTLink.ContactID = Contact.ID )
                            left join Address on ((Address.Grouping = ContactLink.AddressGrouping and (Address.ForeignTable= '[Company]' )))
                            left join Company on (Company.ID = Address.ForeignID);";

                if (!String.IsNullOrEmpty(sql) && RunSelectQueryInGrid != null )
                {
                    RunSelectQueryInGrid(sql);
                    completedOk = true;
                }
                   

                if (completedOk == false)
                    Help();


            }

            private bool Help()
            {
                OutputMessage = @"Commands:

REPORT HELP         This
REPORT CONTACTS     list all contacts

";

                return true;
            }
        }
    }
}
