// Stand-in for the Jet Replication Objects COM library (JRO), which compacts Access (.mdb)
// databases on Windows and can't be had here. It declares the one member the data layer calls;
// the engine itself comes from the COM class the caller creates, and where there is none (not
// Windows) creating it fails and the caller reports the compaction as not done.
namespace JRO
{
    public interface JetEngine
    {
        /// <summary>Copies the database of the source connection, compacted, to the destination connection's file.</summary>
        void CompactDatabase(string SourceConnection, string Destconnection);
    }
}
