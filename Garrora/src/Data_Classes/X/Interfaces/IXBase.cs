/*
 * Read-only identity and sync markers for X records: an ID, two GUID strings and a modification
 * date.
 */
using System;

namespace Garrora.Data_Classes.X.Interfaces
{
    public interface IXBase
    {
        DateTime DateModified { get; }

        int ID { get; }

        string SyncVersionGUID { get; }

        string SyncGUID { get; }
    }
}
