/*
 * Describes one nominal account: its reference, name, account type and nominal type.
 */
using System;

namespace Garrora.Accounting.Interfaces
{
    public interface INominalRecord
    {
        string AccountRef { get; set; }
        Account.AccountType Type { get; set; }
        string Name { get; set; }
        string NominalType { get; set; }
    }
}
