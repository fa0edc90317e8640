/*
 * Kinds of database required, numbered explicitly from 0 to 3.
 */
namespace Garrora
{
	public enum eDatabaseTypeRequired
	{
		StandardApplication = 0,
		InHouseDatabase = 1,
		SystemRestore = 2,
		Skynet = 3
	}
}
