/*
 * Exposes an object's documents, with and without deleted ones and without their data, plus its
 * cloud storage folder path.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora
{
    public interface IHasDocuments
    {
        List<TDocument> DocumentsIncludingDeleted { get; }
        List<TDocument> Documents { get; }
        List<TDocument> DocumentsNoDataIncludingDeleted { get; }
        List<TDocument> DocumentsNoData { get; }
        string CloudStorageFolderPath { get; }
    }
}
