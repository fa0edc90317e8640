/*
 * Whether a primary key counter steps up or down.
 */
namespace Garrora
{
	public enum eDatabasePrimaryKeyCounterDirection
	{
		Increment,
		Decrement
	}
}
