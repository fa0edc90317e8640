/*
 * Read-only identity of an item a signature is used on: title, number, prefix, start date,
 * company, ID, database table name and item type as a string.
 */
using System;
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface ISignatureUseItem
    {
        string Title { get; }
        int Number { get; }
        string Prefix { get; }
        DateTime? StartDate { get; }
        TCompany Company { get; }
        int ID { get; }
        string DatabaseTableName { get; }

        string ItemType { get; }
    }
}
