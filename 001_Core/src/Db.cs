using System.Linq;

namespace Core
{
    public class Db
    {
        public enum Errors
        {
            CheckInProgress, // In progress 		
            Ok, // Worked 			
            Unknown, // Unknow fail
            NonGarroraDBError,
            Running, // already in use!!			
            CannotFindSpecifiedConnection,
            UnknownAccessError, // Generic failure error			
            BadAccessPassword, // Bad access container password!			
            DatabaseTypeNotSpecified,
            IncompatibilityOccured,
            CannotConnect, // Cannot connect to the SQL database			
            CannotConnectToSever, // Cannot connect to the specfied SQL server instance	
            MissingAccessFile, // File not found!	
            BadAccessFile, // Bad database file:	
            CannotWriteToAccessFile, // Cannot write to database file:	
            CannotReadAccessFile, // Cannot read from database file:	
            NotSupportedInAccess, // Not supported in Access database!				
            SQLSyntaxError,
            PermissionDenied,
            MissingColumn,
            MissingTable,
            TimeOut,
            TimeError,
            CannotConnectToSQLDatabase,
            CannotAlterSQLDatabase,
            SQL2000AndEarlierNotSuppored,
            DatabaseFilesInUse,
            InvalidSOAPAddress,
            InvalidSOAPTransportKey,
            NotConfigured,
            AlreadyExists,
            InUse,
            CannotCreateBackup,
            CannotReadRestore,
            CannotOverwriteDBFiles,
            CannotCreateTables,
            KeyViolation,
            ReplicationError,
            ReplicationNotConfigured,
            ReplicaNotInThePRIMARYorSECONDARY,
            AccessJoinsWithMultipleConditionsWorkFunny,
            LoginFailed,
            CannotUseAccessOn64Bit,
            CannotCreateUsersInSQL2000,
            NotV4Database,
            V3Database,
            AzureDatabase,
            SuppliedPasswordNotStrongEnough,
            TryRestoreAgain,
            UseNotSupport,
            UserDisabled,
            PasswordExpired,
            PasswordChangeNeeded,
            DoesntExist
        }
    }
}
