// This should only be used at the data access layer
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Web.Services.Protocols;
using Core;
using Core.Exceptions;
using static Core.Db;
using Garrora.Data;

namespace Garrora
{
	/// <summary>
	/// Translates exceptions raised by data access into the program's own exception types and
	/// Errors codes, keyed on the exact runtime type, the error number and substrings of the
	/// message.
	/// </summary>
	public class ExceptionHandling
	{
		/// <summary>
		/// Result of a translation: Error is the Errors code chosen, and Exception is the
		/// replacement to throw, left null when no replacement was built.
		/// </summary>
		public class TErrorInformation
		{
			public Errors Error;
			public Exception Exception;
		}

		/// <summary>
		/// Returns the replacement built by GetErrorInfo, or the caught exception itself when none
		/// was built, as happens for a SoapException without the transport key text or for any type
		/// not tested there.
		/// </summary>
		public static Exception ExceptionHandler(Exception exception, string methodName, string tableName = null, int? id = null, string sql = null)
		{
			return GetErrorInfo(exception, methodName, tableName, sql).Exception ?? exception;
		}

        public static TErrorInformation GetErrorInfo(Exception caughtException, string methodName, string tableName = null, string sql = null)
		{
			// Defaults are no replacement and Errors.Unknown, and they stay that way when no
			// branch below matches.
			TErrorInformation result = new TErrorInformation();
			result.Exception = null;
			result.Error = Errors.Unknown;

			bool retry;
			string txt;

			// The type tests compare exact types, so a subclass of a tested exception matches none
			// of them. Only SQL Server errors get their number in the text, as "{type} (Number
			// 208): {message}".
			if(caughtException.GetType() == typeof(System.Data.SqlClient.SqlException))
			{
				// Special
				txt = "{0} (Number {1}): {2}";
				txt = string.Format(txt, caughtException.GetType().ToString(), ((SqlException)caughtException).Number, caughtException.Message);
			}
			else
			{
				txt = "{0}: {1}";
				txt = string.Format(txt, caughtException.GetType().ToString(), caughtException.Message);
			}

			// Appends the method name as " at Name"; an empty string skips it.
			if(methodName != "")
			{
				txt += string.Format(" at {0}", methodName);
			}

			// Only the first inner exception's message is added, not any deeper ones.
			if(caughtException.InnerException != null)
			{
				txt = txt + " Inner: " + caughtException.InnerException.Message;
			}

			// A SoapException becomes InvalidSOAPKey only when its message carries the transport
			// key text; the Error code stays Unknown in that case.
			if(caughtException.GetType() == typeof(SoapException))
			{
				SoapException SE = (SoapException)caughtException;
				if(SE.Message.Contains("The SOAP Transport Key was incorrect"))
				{
					result.Exception = new InvalidSOAPKey();
				}
			}

			if(caughtException.GetType() == typeof(UriFormatException))
			{
				result.Error =  Errors.BadURL;

				if(result.Exception == null)
				{
					result.Exception = new DbException(txt, result.Error);
				}
			}

			if(caughtException.GetType() == typeof(InvalidOperationException))
			{
				InvalidOperationException IOE = (InvalidOperationException)caughtException;
				// Two wordings of an unusable connection are treated as the database being
				// unreachable, and the result can ask the caller to retry.
				if(IOE.Message.IndexOf("ExecuteReader: Connection property has not been initialized") > -1 ||
					IOE.Message.IndexOf("ExecuteReader requires an open and available Connection") > -1)
				{
					// This will happen if we a) check the ERP, but we can't see the SQL/Access DB (the Invalid Operation just wraps the original error)
					// If we see it, it's DB issue and not a Garrora issue.  Status should remain "One of the tables in the schema cannot be 
					// opened at the moment.  Please try again later.  (Click More Info for details)"

					if(++TBase.RetriesSoFar > 3)
					{
						// The shared TBase.RetriesSoFar counter is raised before the test.
						// Starting from 0, the first three hits give 1, 2 and 3 with retry true.
						// The fourth gives 4, which resets the counter to 0 and sets retry false,
						// so the next hit starts a fresh cycle. The OleDb and SQL branches below
						// use the same counter.
						TBase.RetriesSoFar = 0;
						retry = false;
					}
					else
					{
						retry = true;
					}

					result.Error = Errors.CantOpenDatabase;
					// CannotSeeDatabase carries the retry flag and keeps the original exception
					// inside it.
					result.Exception = new CannotSeeDatabase("Cannot see database", retry, IOE);
				}
				else if(IOE.Message.IndexOf("Client found response content type of 'text/html; charset=utf-8', but expected 'text/xml'.") > -1)
				{
					// These cases only set the code; the DbException built at the end of this
					// branch carries the composed text.
					result.Error = Errors.CantOpenDatabase;
				}
				else if(IOE.Message.IndexOf("Timeout expired") > -1)
				{
					result.Error = Errors.CantOpenDatabase;
				}
				else if(IOE.Message.IndexOf("The 'Microsoft.Jet.OLEDB.4.0' provider is not registered on the local machine.") > -1)
				{
                    // Only a 64-bit process gets the specific message. Otherwise the code stays
                    // Unknown and the generic DbException is built below.
                    if (cUtils.Is64Bit() && !cUtils.Is32BitProcessOn64BitProcessor())
                    {
                        result.Error = Errors.AttemptToUse64BitAccessProvider;
                        txt =
                            "Cannot use an Access Database on 64-bit.  Please use the 32-bit version of Garrora";
                        result.Exception = new DbException(txt, result.Error);
                    }
				}

				// Every InvalidOperationException leaves this branch with a replacement exception.
				if(result.Exception == null)
				{
					result.Exception = new DbException(txt, result.Error);
				}
			}

			if(caughtException.GetType() == typeof(OleDbException))
			{
				// The checks below run in order and the first match wins, so a message that
				// matches several texts gets the earliest code. For example, "duplicate" is only
				// reached when none of the texts above it matched.
				OleDbException DBE = (OleDbException)caughtException;
				if(DBE.Message.IndexOf("Make sure that the path name is spelled correctly and that you are connected to the server") > -1 ||
					DBE.Message.IndexOf("Disk or network error.") > -1)
				{
					// Same shared retry cycle as in the connection case above.
					if(++TBase.RetriesSoFar > 3)
					{
						TBase.RetriesSoFar = 0;
						retry = false;
					}
					else
					{
						retry = true;
					}

					result.Error = Errors.CantOpenDatabaseFile;
					result.Exception = new CannotSeeDatabase("Cannot see database", retry, DBE);
				}
				else if(DBE.Message.IndexOf("Query is too complex") > -1)
				{
					result.Error = Errors.QueryIsTooLarge;
				}
				else if(DBE.Message.Contains("Syntax error in field definition"))
				{
					result.Error = Errors.DDLScriptHasSyntaxErrors;
				}
				else if(DBE.Message.Contains("No such index"))
				{
					result.Error = Errors.ColumnNotFound;
				}
				else if(DBE.Message.Contains("already has an index named"))
				{
					result.Error = Errors.KeyViolation;
				}
				else if(DBE.Message.Contains("Primary key already exists"))
				{
					result.Error = Errors.KeyViolation;
				}
				else if(DBE.Message.Contains("constraint") && DBE.Message.Contains("does not exist"))		// This is for updating a default constraint
				{
					result.Error = Errors.ColumnNotFound;
				}
				else if((uint)DBE.ErrorCode == 0x80004005 && DBE.Message.IndexOf("Could not find file") > - 1)
				{
					result.Error = Errors.CantOpenDatabaseFile;
				}
				else if((uint)DBE.ErrorCode == 0x80004005 && DBE.Message.IndexOf("Unrecognized database format") > - 1)
				{
					result.Error = Errors.CantOpenDatabase_BadFormat;
				}
				else if(DBE.Message.IndexOf("The search key was not found in any record") > -1)
				{
					result.Error = Errors.CantOpenDatabase_BadFormat;
				}
				else if(DBE.Message.IndexOf("Operation must use an updateable query.") > -1)
				{
					// The replacement's code is ConfigurationProblem, while result.Error itself
					// stays Unknown.
					result.Exception = new DbException("Cannot write to Access file", Errors.ConfigurationProblem);
				}
				else if(DBE.Message.ToLower().IndexOf("duplicate") > -1)
				{
					// A duplicate on the lock table becomes DuplicateLockAttempted, so lock
					// contention is told apart from an ordinary key violation. The lowercased test
					// matches "duplicate" in any case anywhere in the message.
					if(tableName == TLock.DatabaseTableName)
					{
						result.Exception = new DuplicateLockAttempted("Lock table constraint violation", DBE);
					}
					else
					{
						result.Exception = new GarroraKeyViolation("Key violation", DBE);
					}
				}
				else if(DBE.Message.IndexOf("The workgroup information file is missing or opened") > -1)
				{
					result.Error = Errors.WorkgroupFileLocked;
				}
				else if(DBE.Message.IndexOf("Unspecified error: DB_E_ERRORSINCOMMAND(0x80040E14)") > -1)
				{
					result.Error = Errors.CorruptedDBCode40014ErrorsInCommand;
				}
				else if((uint)DBE.ErrorCode == 0x80040E21)
				{
					// The tests on the error code alone come after the message tests, so they
					// apply only when none of the texts above matched.
					result.Error = Errors.KeyViolation;
				}
				else if((uint)DBE.ErrorCode == 0x80040E2C)
				{
					result.Error = Errors.KeyViolation;
				}
				else if((uint)DBE.ErrorCode == 0x80004005 && DBE.Message.Contains("already exists"))
				{
					result.Error = Errors.TableAlreadyExists;
				}
				else
				{
					// The fallback uses the provider's message alone, without the type name,
					// method name or inner message gathered in txt.
					result.Error = Errors.DBException;
					result.Exception = new DbException(DBE.Message, result.Error);
				}

				// The disk-error text goes to the console with the current retry count, after the
				// classification above has already run.
				if(DBE.Message.IndexOf("Disk or network error.") > -1)
				{
					// Don't know why we get this
					Console.WriteLine("DISK ERROR - Don't know why we get this (RetriesSoFar = {0})", TBase.RetriesSoFar);
				}

                // Every OleDbException clears the shared TSuperBase.accessConnection, whichever
                // branch matched.
                TSuperBase.accessConnection = null;

				// Branches that only set a code get a DbException with the composed text here.
				if(result.Exception == null)
				{
					result.Exception = new DbException(txt, result.Error);
				}
			}
			else if(caughtException.GetType() == typeof(SqlException))
			{
				SqlException SqlErr = (SqlException)caughtException;

				// Numbers not listed keep Errors.Unknown and fall through to the generic
				// DbException below.
				switch (SqlErr.Number)
				{
                    case -2:	// This is a timeout.
                    case -1:	// This is a timeout.
                    case 2:
                    case 5:
                    case 40:
                    case 53:
                    case 64:
                    case 121:
                    case 233:	// This is a timeout. 
                    case 258:	// This is a timeout. 
                    case 983:	// No truansaction is active.  This happens when lock table fails.
                    case 1236:
                    case 6005:
                    case 10054:
                    case 17142:
                        {
                            // These connection-level numbers set TBase.PossibleDatabaseIssue and
                            // use the same shared retry cycle as the other branches.
                            TBase.PossibleDatabaseIssue = true;

                            if (++TBase.RetriesSoFar > 3)
                            {
                                TBase.RetriesSoFar = 0;
                                retry = false;
                            }
                            else
                            {
                                retry = true;
                            }

                            result.Error = Errors.CantOpenDatabase;
                            result.Exception = new CannotSeeDatabase("Cannot see database", retry, SqlErr);
                            break;
                        }
                    case 0:
                        {
                            // Number 0 maps to a code only for the SSPI context message; other
                            // number-0 errors stay Unknown.
                            if (caughtException.Message.Contains("Cannot generate SSPI context"))
                            {
                                result.Error = Errors.SQLServerSSPIError;
                            }
                            break;
                        }
					case 134:
						result.Error = Errors.ResultLargerThanMax;
						break;
					case 207:
						result.Error = Errors.ColumnNotFound;
						break;
					case 208:
						result.Error = Errors.TableNotFound;
						break;
					case 262:
						result.Error = Errors.NonSysAdminRole;
						break;
					case 229:
						result.Error = Errors.NonSysAdminRole;
						break;
					case 1088:
						result.Error = Errors.NonSysAdminRole;
						break;
					case 1105:
						{
							// Both sizes are divided by 1024 twice and shown with "#,##0", so
							// 10485760 gives "10". This case builds the exception directly and
							// leaves Error as Unknown.
							double maxSize = Sql.MaxSizeForExpressVersion() / 1024d / 1024d;
							double dbSize = (Sql.DatabaseSizeIncludingIndexes() / 1024d / 1024d);
							result.Exception = new OutOfDatabaseSpace($"SQL Express out of space {dbSize.ToString("#,##0")} GB of {maxSize.ToString("#,##0")} GB", SqlErr);
							break;
						}
					case 1779:
						result.Error = Errors.KeyViolation;
						break;
					case 1801:
						result.Error = Errors.KeyViolation;
						break;
					case 1834:	// Full text search on column with full text index
						result.Error = Errors.VarCharMax;
						break;
					case 1913:
						result.Error = Errors.KeyViolation;
						break;
					case 2627:
						{
							// Same split as the OleDb duplicate case: the lock table gets
							// DuplicateLockAttempted, and any other or null table name gets
							// GarroraKeyViolation.
							if(tableName == TLock.DatabaseTableName)
							{
								result.Exception = new DuplicateLockAttempted("Lock table constraint violation", SqlErr);
							}
							else
							{
								result.Exception = new GarroraKeyViolation("Key violation", SqlErr);
							}
							break;
						}
					case 2705:
						result.Error = Errors.KeyViolation;
						break;
					case 2714:
						result.Error = Errors.KeyViolation;
						break;
					case 3201:	// This happens on tape drive? 
						// Both the replacement and the code are set here, so the DbException below
						// is not built.
						result.Exception = new CannotCreateDBBackup("Don't have access to Backup or Restore location", SqlErr);
						result.Error = Errors.NoBackupPermissions;
						break;
					case 3701:
						result.Error = Errors.ColumnNotFound;
						break;
					case 3702:
						result.Error = Errors.TableCannotBeDropped;
						break;
					case 3728:
						result.Error = Errors.ColumnNotFound;
						break;
					case 4060:
						result.Error = Errors.SQLServerDatabaseBad;
						break;
					case 5011:
						result.Error = Errors.DatabaseInReadOnlyMode;
						break;
					case 15023:
						result.Error = Errors.KeyViolation;
						break;
					case 15025:
						result.Error = Errors.KeyViolation;
						break;
					case 15063:
						result.Error = Errors.KeyViolation;
						break;
					case 15116:
						result.Error = Errors.LoginCannotBeChanged;
						break;
					case 15118:
						result.Error = Errors.LoginCannotBeChanged;
						break;
					case 15247:	// User does not have permission to perform this action.
						result.Error = Errors.NonSysAdminRole;
						break;
					case 18456:
						result.Error = Errors.BadSQLLogin;
						break;
					case 18452:		// Restricted to SQL Logins
						result.Error = Errors.BadSQLLogin;
						break;
					case 20028:
						result.Error = Errors.NoReplicationPublisher;
						// Cases that replace txt make both the DbException below and the debug log
						// carry this fixed text instead of the composed type, number and message.
						txt = "You must configure Publishing and Distribution before setting up replication (right click on Replication folder, and then click Configure Distribution).";
						break;
					case 21089:
						result.Error = Errors.NonSysAdminRole;
						txt = "Only members of the sysadmin fixed server role can perform this operation.";
						break;
					case 21531:
						result.Error = Errors.ReplicationSubscriberRestructure;
						txt = "SQL Replication: An attempt was made to restructure a Subscriber SQL database.  The Publisher should push the restructure.";
						break;
					case 40508:
						result.Error = Errors.NotSupportedInAzure;
						txt =
						"USE statement is not supported to switch between databases.  This may be because you're using Azure";
						break;
					case 40615:
						result.Error = Errors.CantConnectToServer;
						txt =
							"Cannot connect to server.  Is your IP Address being activly blocked?";
						break;
					case 18470:
						result.Error = Errors.UserIsDisabled;
						txt = "SQL Server user is disabled";
						break;
					case 18487:
						result.Error = Errors.PasswordExpired;
						txt = "SQL Server password has expired";
						break;
					case 18488:
						result.Error = Errors.MustChangePassword;		
						txt = "SQL Server password needs to be changed";
						break;
				}

				if(result.Exception == null)
				{
                    // Only this branch passes the SQL text on to DbException.
                    result.Exception = new DbException(txt, sql, result.Error);
				}
			}

			// The text is logged for every exception, including ones whose replacement does not
			// carry it.
			TDebug.Write(eDebugType.Error, txt);

			return result;
		}
	}
}
