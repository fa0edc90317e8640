/*
 * Builds and tests a connection to an Access database file through the Jet OLE DB 4.0 provider,
 * using the file path and optional credentials held in the base class. The user picks the file
 * through a bound browse command. TestSpecificConnection opens the derived string to record a pass
 * or fail state, and DatabaseConfig turns the same values into a TDbConfig.
 */
using Garrora.Data;
using Garrora.Data_Migration___Conversion.Certification;
using System;
using System.Data.Common;
using System.Windows;
using System.Windows.Forms;

namespace Garrora.Data_Migration___Conversion.Certification
{
    public class AccessConnectionSpec : ConnectionSpecBase
    {
        public override eConnectionType ConnectionType
        {
            get
            {
                return eConnectionType.Access;
            }
        }

        protected override void OnAfterFileOrServerSet()
        {
            
        }
      

        /// <summary>
        /// Three forms are possible. An empty UserName with a Password gives the database-password
        /// form, and both set gives the user ID form. Anything else, including a UserName with no
        /// Password, gives the bare path in single quotes. For example, UserName "" with Password
        /// "p" takes the first branch.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                if (string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password))
                {
                    return "Provider=Microsoft.Jet.OLEDB.4.0; Data source=\"" + FilePathOrServer + "\";Jet OLEDB:Database Password=\"" + Password + "\"";
                }
                else if(!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password))
                {
                    return "Provider=Microsoft.Jet.OLEDB.4.0; Data source=\"" + FilePathOrServer + "\";Jet OLEDB: User ID = \"" + UserName + "\" ; Password=\"" + Password + "\";";
                }
                else
                {
                    return "Provider=Microsoft.Jet.OLEDB.4.0; Data source='" + FilePathOrServer + "';";
                }
            }
          
        }

        /// <summary>
        /// The getter is true whenever either credential is non-empty. The setter passes the value
        /// to the base, but that does not change what this getter returns.
        /// </summary>
        public override bool UseLoginInformation
        {
            get
            {
                if (!string.IsNullOrEmpty(UserName) || !string.IsNullOrEmpty(Password))
                {
                    return true;
                }

                return false;
            }
            set
            {
                base.UseLoginInformation = value;
            }
        }

        /// <summary>
        /// Kept out of JSON; each read creates a new DelegateCommand bound to BrowseToDB.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public System.Windows.Input.ICommand BrowseToDBCommand
        {
            get
            {
                return new DelegateCommand(BrowseToDB);
            }
        }

        private void BrowseToDB(object parameter)
        {
            OpenFileDialog OpenFileDialog1 = new OpenFileDialog();

            if (OpenFileDialog1.ShowDialog() == DialogResult.OK)
            {
                FilePathOrServer = OpenFileDialog1.FileName;
            }
        }


        public override void TestSpecificConnection(object parameter)
        {
          

            try
            {
                // The using block disposes the connection once the open check is done; any
                // exception is shown to the user and marks the state Failed.
                using (DbConnection conn = new System.Data.OleDb.OleDbConnection(this.ConnectionString))
                {
                    conn.Open();
                    ConnectionState = eConnectionState.Passed;
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                ConnectionState = eConnectionState.Failed;
            }

            // Raised after both outcomes so bound views refresh the state message.
            OnPropertyChanged("ConnectionStateMessage");
        }
        public AccessConnectionSpec():base()
        {
            // With this Password and no UserName, ConnectionString uses the database-password
            // form.
            Password = "<access-db-password>";
        }
        public AccessConnectionSpec(ConnectionDetails details)
        {
            this.FilePathOrServer = details.FilePathOrServer;
            UserName = details.UserName;
            Password = details.Password;
            // ConnectionString is derived from the values just set, so its change is announced
            // here.
            OnPropertyChanged("ConnectionString");
        }

        public override Garrora.TDbConfig DatabaseConfig
        {
            get
            {
                //needs to ignore the current config file
                TDbConfig.AssumeNoConfigFile = true;

                return new TDbConfig() { DatabaseType = Core.eDatabaseType.Access, DbName = this.Database, Server = this.FilePathOrServer, User = UserName, Password = Password, ApplicationName = "Connection" };

            }

        }
    }
}
