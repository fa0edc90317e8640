/*
 * Defines the TClientBackupJobItem table as fourteen nullable pairs of name and SQL type.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
	public class ClientBackupJobItem : TableSchemaBase
	{
		public ClientBackupJobItem() : base(typeof(TClientBackupJobItem))
		{
		}

		public override string[,] Columns
		{
			get
			{
				// Filename, EncryptedFilename, LocalDirectory and JobName take up to 500
				// characters. Status, both checksums and DatabaseType take 200. FileVersion and
				// the three ID columns are ints, and IsDatabaseBackup is a bit.
				return new string[,]
				{
					{"[ClientBackupJobID]", "[int] NULL" },
					{"[RemoteJobID]", "[int] NULL" },
					{"[RemoteJobItemID]", "[int] NULL" },
					{"[Status]", "[nvarchar](200) NULL" },
					{"[FileVersion]", "[int] NULL" },
					{"[FileDate]", "[datetime] NULL" },
					{"[IsDatabaseBackup]", "[bit] NULL" },
					{"[DatabaseType]", "[nvarchar](200) NULL" },
					{"[LocalDirectory]", "[nvarchar](500) NULL" },
					{"[Filename]", "[nvarchar](500) NULL" },
					{"[CheckSum]", "[nvarchar](200) NULL" },
					{"[EncryptedFilename]", "[nvarchar](500) NULL" },
					{"[EncryptedCheckSum]", "[nvarchar](200) NULL" },
					{"[JobName]", "[nvarchar](500) NULL" }
				};
			}
		}
	}
}
