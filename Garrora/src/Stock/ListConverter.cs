/*
 * Appends every element of one list to another and returns the target list. The generic constraint
 * allows each element to be added as the target type without a cast.
 */
namespace Garrora.Stock;

using System.Collections.Generic;

public class ListConverter
{
	public static List<TO_TYPE> AddRange<FROM_TYPE, TO_TYPE>(List<FROM_TYPE> listToCopyFrom, List<TO_TYPE> listToCopyTo) where FROM_TYPE : TO_TYPE
	{
		foreach (FROM_TYPE obj in listToCopyFrom)
		{
			listToCopyTo.Add(obj);
		}
		return listToCopyTo;
	}
}
