/*
 * Item kinds Time, Material and Misc (1 to 3), plus All as 4.
 */
namespace Garrora
{
	using System.Resources;
	using Garrora.Utilities;

	public enum eItemType
	{
		Unknown = 0,
		Time = 1,
		Material = 2,
		Misc = 3,
		All = 4
	}
}
