/*
 * Defines the TClientBackupJob table as six nullable pairs of name and SQL type: an int
 * ServerBackupJobID, four text columns and a DateTime JobDate.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
	public class ClientBackupJob : TableSchemaBase
	{
		public ClientBackupJob() : base(typeof(TClientBackupJob))
		{
		}

		public override string[,] Columns
		{
			get
			{
				return new string[,]
				{
					{"[ServerBackupJobID]", "[int] NULL" },
					{"[BackupType]", "[nvarchar](500) NULL" },
					{"[JobName]", "[nvarchar](500) NULL" },
					{"[SOAPApplicationVersion]", "[nvarchar](200) NULL" },
					{"[SOAPCoreVersion]", "[nvarchar](200) NULL" },
					{"[JobDate]", "[DateTime] NULL" },
				};
			}
		}
	}
}
