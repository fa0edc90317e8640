/*
 * Internal plain implementation of INominalRecord holding an account's reference, type and names.
 */
using Garrora.Accounting.Interfaces;

namespace Garrora.Accounting
{
	internal class NominalRecord : INominalRecord
	{
		public string AccountRef { get; set; }

		public Account.AccountType Type { get; set; }

		public string Name { get; set; }

		public string NominalType { get; set; }
	}
}
