/*
 * Exposes an output filename, print name, type and table name, and an internal object with a flag
 * for using it as the root.
 */
using System;

namespace Garrora.Interfaces
{
    public interface IIsPrintable
    {
        string OutputFilename { get; }

        string PrintName { get; }

        Type PrintType { get; }

        string PrintDatabaseTableName { get; }

        object GetInternalObject { get; }

        bool UseInternalObjectAsRoot { get; }
    }
}
