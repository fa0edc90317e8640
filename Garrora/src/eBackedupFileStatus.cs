/*
 * Backed-up file lookup results: unknown, found, not found, or found as a database.
 */
namespace Garrora
{
	public enum eBackedupFileStatus
	{
		Unknown,
		Found,
		NotFound,
		FoundIsDatabase
	}
}
