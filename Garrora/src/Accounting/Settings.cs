/*
 * Holds static workspace and application names for the Sage and QuickBooks integrations.
 */
namespace Garrora.Accounting
{
	public class Settings
	{
		public static class Sage
		{
			public static string WorkspaceName = "GARRORA4";
		}

		public static class QuickBooks
		{
			public static string ApplicationName = "GARRORA4";
		}
	}
}
