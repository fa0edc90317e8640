using System.ComponentModel;

namespace Garrora.Data
{
    /// <summary>The kinds of source or destination a data conversion reads or writes.</summary>
    public enum eConnectionType
    {
        Access,
        SQL,
        CSV,
        Excel
    }

    /// <summary>Whether a connection's details have been tried, and how it went.</summary>
    public enum eConnectionState
    {
        NotTested,
        Passed,
        Failed
    }

    /// <summary>A database a conversion reads from or writes to: its kind, how to connect, and the
    /// configuration the data layer uses for it.</summary>
    public interface IConnectionSpec
    {
        eConnectionType ConnectionType { get; }
        string ConnectionString { get; }
        TDbConfig DatabaseConfig { get; }
    }

    /// <summary>
    /// The details a user gives for a connection (file or server, database, login) and the result
    /// of trying them; each kind says how it connects.
    /// </summary>
    public abstract class ConnectionSpecBase : IConnectionSpec, INotifyPropertyChanged
    {
        private string _FilePathOrServer;
        private string _Database;
        private string _UserName;
        private string _Password;
        private bool _UseLoginInformation;
        private eConnectionState _ConnectionState = eConnectionState.NotTested;

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract eConnectionType ConnectionType { get; }
        public abstract string ConnectionString { get; }
        public abstract TDbConfig DatabaseConfig { get; }

        /// <summary>Tries the connection and sets ConnectionState.</summary>
        public abstract void TestSpecificConnection(object parameter);

        /// <summary>Runs after the file or server changes (a server's databases are listed again).</summary>
        protected abstract void OnAfterFileOrServerSet();

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string FilePathOrServer
        {
            get { return _FilePathOrServer; }
            set
            {
                _FilePathOrServer = value;
                ConnectionState = eConnectionState.NotTested;
                OnPropertyChanged(nameof(FilePathOrServer));
                OnPropertyChanged(nameof(ConnectionString));
                OnAfterFileOrServerSet();
            }
        }

        public string Database
        {
            get { return _Database; }
            set { _Database = value; ConnectionState = eConnectionState.NotTested; OnPropertyChanged(nameof(Database)); OnPropertyChanged(nameof(ConnectionString)); }
        }

        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; ConnectionState = eConnectionState.NotTested; OnPropertyChanged(nameof(UserName)); OnPropertyChanged(nameof(ConnectionString)); }
        }

        public string Password
        {
            get { return _Password; }
            set { _Password = value; ConnectionState = eConnectionState.NotTested; OnPropertyChanged(nameof(Password)); OnPropertyChanged(nameof(ConnectionString)); }
        }

        public virtual bool UseLoginInformation
        {
            get { return _UseLoginInformation; }
            set { _UseLoginInformation = value; OnPropertyChanged(nameof(UseLoginInformation)); OnPropertyChanged(nameof(ConnectionString)); }
        }

        public eConnectionState ConnectionState
        {
            get { return _ConnectionState; }
            set { _ConnectionState = value; OnPropertyChanged(nameof(ConnectionState)); }
        }

        public string ConnectionStateMessage
        {
            get
            {
                switch (ConnectionState)
                {
                    case eConnectionState.Passed:
                        return "Connection succeeded";
                    case eConnectionState.Failed:
                        return "Connection failed";
                    default:
                        return "Not tested";
                }
            }
        }
    }
}
