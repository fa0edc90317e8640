/*
 * Represents one database connection's settings as a configuration element, with each setting
 * stored as an attribute through the base class indexer. Setters for the fields a user edits raise
 * PropertyChanged, so bound controls refresh. Other properties are computed from the stored
 * attributes: a status text, a connection string, the folder and file-name parts of FileLoc, and a
 * Windows-authentication switch that blanks and restores the credentials. Equality compares Name
 * alone. The constructor that picks a default name and the static name filter both rely on that.
 */
using Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace Garrora
{
    public class ConnectionSectionElement : ConfigurationElement, IEquatable<ConnectionSectionElement>, INotifyPropertyChanged
    {
        /// <summary>
        /// Reflects only the Encrypted flag; the password text itself is never inspected.
        /// </summary>
        public string EncryptionStatus
        {
            get
            {
                if (Encrypted)
                {
                    return "Password is encrypted";
                }
                else
                {
                    return "Password is NOT encrypted";
                }
            }
        }

        public string ConnectionString
        {
            get
            {
                // Built again on every read from the current values, so edits show up at once and
                // nothing is cached here.
                return TdbConnectionStrings.BuildConnectionString(this);
            }
        }

        private const string DEF_NAME_PREFIX = "Connection";
        /// <summary>
        /// Matches with ordinal string ==, so "Conn" and "conn" differ. Returns a new list, empty
        /// when nothing matches. A null list throws at the foreach.
        /// </summary>
        public static List<ConnectionSectionElement> getAllNamed(List<ConnectionSectionElement> pCurrList, string pName)
        {
            List<ConnectionSectionElement> result = new List<ConnectionSectionElement>();

            foreach (ConnectionSectionElement tCon in pCurrList)
            {
                if (tCon.Name == pName)
                {
                    result.Add(tCon);
                }
            }

            return result;
        }

        /// <summary>
        /// Every configuration property keeps its declared default until it is set.
        /// </summary>
        public ConnectionSectionElement() { }

        public ConnectionSectionElement(string pName)
        {
            Name = pName;
        }

        /// <summary>
        /// Tries Connection1, Connection2 and so on until no element in the list has that name. For
        /// example, if the list holds Connection1 and Connection3, i=1 finds a match, then i=2
        /// yields Connection2, which is free. The probe element carries only a name, which is
        /// enough because List.Contains goes through the IEquatable Equals below, and that compares
        /// Name alone.
        /// </summary>
        public ConnectionSectionElement(List<ConnectionSectionElement> pCurrList)
        {
            string tName;
            int i = 1;
            do
            {
                tName = DEF_NAME_PREFIX + i++;
            } while (pCurrList.Contains(new ConnectionSectionElement(tName)));

            Name = tName;
        }

        /// <summary>
        /// Tested, Valid, Duplicate, DatabaseGUID and LicencesInUse are plain fields, not
        /// configuration properties. They are not written to the configuration, and copyFrom does
        /// not copy them.
        /// </summary>
        public bool Tested = false;
        public bool Valid = true;
        public bool Duplicate = false;
        public string DatabaseGUID;
        public int LicencesInUse;
        /// <summary>
        /// Backups of the credentials taken when UseWindowsAuthentication is switched on, and
        /// restored when it is switched off.
        /// </summary>
        private string bkuser = "";
        private string bkpassword = "";

        /// <summary>
        /// Identity is the Name alone, so two elements with different servers but the same name
        /// count as equal. A null argument throws.
        /// </summary>
        public bool Equals(ConnectionSectionElement pOther)
        {
            return this.Name == pOther.Name;
        }

        /// <summary>
        /// A null source is ignored. All listed settings are copied, Name included, so the target
        /// takes the source's identity. Pool, Test, the plain fields and the credential backups are
        /// left as they were. Copying goes through the setters, so properties that notify raise
        /// PropertyChanged.
        /// </summary>
        public void copyFrom(ConnectionSectionElement pOther)
        {
            if (pOther != null)
            {
                this.TransportProtocol = pOther.TransportProtocol;
                this.DatabaseType = pOther.DatabaseType;
                this.DbName = pOther.DbName;
                this.FileLoc = pOther.FileLoc;
                this.Instance = pOther.Instance;
                this.Name = pOther.Name;
                this.Other = pOther.Other;
                this.Password = pOther.Password;
                this.Encrypted = pOther.Encrypted;
                this.v4 = pOther.v4;
                this.UseGUIDIdentity = pOther.UseGUIDIdentity;
                this.TemporaryDB = pOther.TemporaryDB;
                this.SOAPTransportKey = pOther.SOAPTransportKey;
                this.Server = pOther.Server;
                this.User = pOther.User;
                this.ConnectionTimeout = pOther.ConnectionTimeout;
                this.CommandTimeout = pOther.CommandTimeout;
                this.MaxPoolSize = pOther.MaxPoolSize;
                this.ConnectionPooling = pOther.ConnectionPooling;
                this.DebugLevel = pOther.DebugLevel;
                this.UseConnect = pOther.UseConnect;
                this.DesktopNotification = pOther.DesktopNotification;
                this.WriteReadTime = pOther.WriteReadTime;
                this.ApplicationName = pOther.ApplicationName;
                this.IsDevice = pOther.IsDevice;
                this.TransactionIsolationLevel = pOther.TransactionIsolationLevel;
                this.UpdateDatabaseFilePath = pOther.UpdateDatabaseFilePath;
            }
        }

        /// <summary>
        /// Name is the key attribute of the element. A stored element that lacks it falls back to
        /// "Connection".
        /// </summary>
        [ConfigurationProperty("Name", IsRequired = true, IsKey = true, DefaultValue = "Connection")]
        [DefaultSettingValue("Connection1")]
        public string Name
        {
            get { return (string)this["Name"]; }
            set { this["Name"] = value; OnPropertyChanged(nameof(Name)); }
        }

        [ConfigurationProperty("Pool", IsRequired = false, DefaultValue = "A")]
        public string Pool
        {
            get { return (string)this["Pool"]; }
            set { this["Pool"] = value; }
        }

        [ConfigurationProperty("UpdateDatabaseFilePath", IsRequired = false, DefaultValue = false)]
        public bool UpdateDatabaseFilePath
        {
            get { return (bool)this["UpdateDatabaseFilePath"]; }
            set { this["UpdateDatabaseFilePath"] = value; }
        }

        [ConfigurationProperty("DatabaseType", IsRequired = false, DefaultValue = "SQLServer")]
        [DefaultSettingValue("SQLServer")]
        public eDatabaseType DatabaseType
        {
            get { return (eDatabaseType)this["DatabaseType"]; }
            set { this["DatabaseType"] = value; OnPropertyChanged(nameof(DatabaseType)); }
        }

        [ConfigurationProperty("TransportProtocol", IsRequired = false, DefaultValue = "Standard")]
        [DefaultSettingValue("Standard")]
        public eTransportProtocol TransportProtocol
        {
            get { return (eTransportProtocol)this["TransportProtocol"]; }
            set { this["TransportProtocol"] = value; }
        }

        [ConfigurationProperty("TransactionIsolationLevel", IsRequired = false, DefaultValue = "ReadUncommitted")]
        public eTransactionIsolationLevel TransactionIsolationLevel
        {
            get { return (eTransactionIsolationLevel)this["TransactionIsolationLevel"]; }
            set { this["TransactionIsolationLevel"] = value; }
        }

        [ConfigurationProperty("V4", IsRequired = false, DefaultValue = "true")]
        public bool v4
        {
            get { return (bool)this["V4"]; }
            set { this["V4"] = value; }
        }

        [ConfigurationProperty("TemporaryDB", IsRequired = false, DefaultValue = "false")]
        public bool TemporaryDB
        {
            get { return (bool)this["TemporaryDB"]; }
            set { this["TemporaryDB"] = value; }
        }

        [ConfigurationProperty("SOAPTransportKey", IsRequired = false)]
        public string SOAPTransportKey
        {
            get { return (string)this["SOAPTransportKey"]; }
            set { this["SOAPTransportKey"] = value; }
        }

        [ConfigurationProperty("ConnectionTimeout", IsRequired = false, DefaultValue = 15)]
        [DefaultSettingValue("SQL")]
        public int ConnectionTimeout
        {
            get { return (int)this["ConnectionTimeout"]; }
            set { this["ConnectionTimeout"] = value; }
        }

        [ConfigurationProperty("ApplicationName", IsRequired = false, DefaultValue = "Garrora 4")]
        [DefaultSettingValue("SQL")]
        public string ApplicationName
        {
            get { return (string)this["ApplicationName"]; }
            set { this["ApplicationName"] = value; }
        }

        [ConfigurationProperty("MaxPoolSize", IsRequired = false, DefaultValue = 100)]
        [DefaultSettingValue("SQL")]
        public int MaxPoolSize
        {
            get { return (int)this["MaxPoolSize"]; }
            set { this["MaxPoolSize"] = value; }
        }

        [ConfigurationProperty("ConnectionPooling", IsRequired = false, DefaultValue = true)]
        [DefaultSettingValue("SQL")]
        public bool ConnectionPooling
        {
            get { return (bool)this["ConnectionPooling"]; }
            set { this["ConnectionPooling"] = value; }
        }

        [ConfigurationProperty("CommandTimeout", IsRequired = false, DefaultValue = 30)]
        [DefaultSettingValue("SQL")]
        public int CommandTimeout
        {
            get { return (int)this["CommandTimeout"]; }
            set { this["CommandTimeout"] = value; }
        }

        [ConfigurationProperty("User", IsRequired = false, DefaultValue = "")]
        public string User
        {
            get { return (string)this["User"]; }
            set { this["User"] = value; OnPropertyChanged(nameof(User)); }
        }

        [ConfigurationProperty("Password", IsRequired = false, DefaultValue = "")]
        public string Password
        {
            // The getter trims, but the stored value is left untrimmed. A password of only spaces
            // therefore reads as "", which also makes UseWindowsAuthentication report true.
            get { return ((string)this["Password"]).Trim(); }
            set { this["Password"] = value; OnPropertyChanged(nameof(Password)); }
        }

        [ConfigurationProperty("FileLoc", IsRequired = false, DefaultValue = "")]
        public string FileLoc
        {
            get { return (string)this["FileLoc"]; }
            set { this["FileLoc"] = value; OnPropertyChanged(nameof(FileLoc)); }
        }

        [ConfigurationProperty("Server", IsRequired = false, DefaultValue = "")]
        public string Server
        {
            get { return (string)this["Server"]; }
            set { this["Server"] = value; OnPropertyChanged(nameof(Server)); }
        }

        [ConfigurationProperty("Instance", IsRequired = false, DefaultValue = "")]
        public string Instance
        {
            get { return (string)this["Instance"]; }
            set { this["Instance"] = value; OnPropertyChanged(nameof(Instance)); }
        }

        [ConfigurationProperty("DbName", IsRequired = false, DefaultValue = "")]
        public string DbName
        {
            get { return (string)this["DbName"]; }
            set { this["DbName"] = value; OnPropertyChanged(nameof(DbName)); }
        }

        /// <summary>
        /// Marked required, so reading a stored element without an Other attribute fails in the
        /// configuration system.
        /// </summary>
        [ConfigurationProperty("Other", IsRequired = true, DefaultValue = "")]
        public string Other
        {
            get { return (string)this["Other"]; }
            set { this["Other"] = value; }
        }

        [ConfigurationProperty("Encrypted", IsRequired = false, DefaultValue = "false")]
        public bool Encrypted
        {
            get { return (bool)this["Encrypted"]; }
            set { this["Encrypted"] = value; }
        }

        [ConfigurationProperty("UseGUIDIdentity", IsRequired = false, DefaultValue = "false")]
        public bool UseGUIDIdentity
        {
            get { return (bool)this["UseGUIDIdentity"]; }
            set { this["UseGUIDIdentity"] = value; }
        }

        [ConfigurationProperty("DebugLevel", IsRequired = false, DefaultValue = 5)]
        public int DebugLevel
        {
            get { return (int)this["DebugLevel"]; }
            set { this["DebugLevel"] = value; }
        }

        [ConfigurationProperty("DesktopNotification", IsRequired = false, DefaultValue = "true")]
        public bool DesktopNotification
        {
            get { return (bool)this["DesktopNotification"]; }
            set { this["DesktopNotification"] = value; }
        }

        [ConfigurationProperty("WriteReadTime", IsRequired = false, DefaultValue = "true")]
        public bool WriteReadTime
        {
            get { return (bool)this["WriteReadTime"]; }
            set { this["WriteReadTime"] = value; }
        }

        [ConfigurationProperty("UseConnect", IsRequired = false, DefaultValue = "true")]
        public bool UseConnect
        {
            get { return (bool)this["UseConnect"]; }
            set { this["UseConnect"] = value; }
        }

        [ConfigurationProperty("Test", IsRequired = false, DefaultValue = "")]
        public string Test
        {
            get { return (string)this["Test"]; }
            set { this["Test"] = value; }
        }

        [ConfigurationProperty("IsDevice", IsRequired = false, DefaultValue = false)]
        public bool IsDevice
        {
            get { return (bool)this["IsDevice"]; }
            set { this["IsDevice"] = value; }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers the null-conditional call does nothing. A null propertyName is the
        /// INotifyPropertyChanged signal that all properties changed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion


        public bool UseWindowsAuthentication
        {
            // True exactly when both User and the trimmed Password are empty, so the mode is
            // derived from the credentials and not stored.
            get { return User == "" && Password == ""; }
            set
            {
                // Turning the mode on saves then clears the credentials, and turning it off
                // restores the saved pair. For example, with User "sa" and Password "x", setting
                // true stores sa/x and blanks both, and setting false puts sa/x back. Setting true
                // twice overwrites the backup with the blanks, so a later false restores empty
                // values. Setting false first restores the initial "" values, which leaves the
                // mode on.
                if (value)
                {
                    bkuser = User;
                    bkpassword = Password;
                    User = "";
                    Password = "";
                }
                else
                {
                    User = bkuser;
                    Password = bkpassword;
                }
                // Raised after User and Password have raised their own notifications, so a
                // listener sees the final state.
                OnPropertyChanged(nameof(UseWindowsAuthentication));
            }
        }


        public string FileLocFilePath
        {
            get
            {
                // For FileLoc "C:\Data\db.fdb" this returns "C:\Data". For an empty FileLoc it
                // returns "" without calling Path.
                if (!string.IsNullOrEmpty(this.FileLoc))
                {
                    return Path.GetDirectoryName(this.FileLoc);
                }

                return "";
            }
            set
            {
                // A trailing backslash is added only when missing, and the current file name is
                // kept. For example, with FileLoc "C:\Data\db.fdb" and value "D:\New", FileLoc
                // becomes "D:\New\db.fdb". A null value throws at EndsWith.
                string tFolder = value.EndsWith("\\") ? value : value + "\\";
                this.FileLoc = tFolder + Path.GetFileName(this.FileLoc);
                // FileLoc's setter has already notified for FileLoc. This adds a notice for the
                // folder view.
                OnPropertyChanged(nameof(FileLocFilePath));
            }
        }

        public string FileLocFileName
        {
            get
            {
                return Path.GetFileName(this.FileLoc);
            }
            set
            {
                // Rebuilds the path from the current folder part. For example, with FileLoc
                // "C:\Data\db.fdb" and value "other.fdb", FileLoc becomes "C:\Data\other.fdb".
                // When FileLoc is empty, the folder reads "" and becomes "\", giving "\other.fdb".
                // Only the FileLoc setter notifies here.
                string tFolder = FileLocFilePath.EndsWith("\\") ? FileLocFilePath : FileLocFilePath + "\\";
                this.FileLoc = tFolder + value;
            }
        }
    }
}
