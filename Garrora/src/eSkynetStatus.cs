/*
 * Skynet states, from Unknown through Sending and Queued to NotAvailable.
 */
namespace Garrora
{
	public enum eSkynetStatus
	{
		Unknown,
		Available,
		Sending,
		Queued,
		NeedsUpdating,
		Deleted,
		NotAvailable,
	}
}
