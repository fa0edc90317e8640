/*
 * Loads every row of DistributionBoardLibrary into instances of this class, one per
 * LoadSpecificData call on the reader's current row. GetCountQuery counts the same table with no
 * filter.
 */
using System.Collections.Generic;
using Core;
using static Core.Db;
using Garrora.Printing;
using System.Linq;

namespace Garrora.Data.ELLATRAObjects
{
	public class DistributionBoards : ELLATRAConversionPropertyBase
	{

		public int ID { get; set; }
		public string Description { get; set; }
		public string ShortCode { get; set; }


		public string OverrideName { get; set; }

		public override string GetDataQuery
		{
			get
			{
				return "Select ID, [CircuitDetailsLocationOfDistributionBoard], [CircuitDetailsDistributionBoardDesignation] From DistributionBoardLibrary";
			}
		}

		public override string GetCountQuery
		{
			get
			{
				return "select count(id) from DistributionBoardLibrary";
			}
		}

        public override void LoadSpecificData<T>(System.Data.Common.DbDataReader reader, List<T> list)
		{

			 // The location column at ordinal 1 becomes Description, and the designation column at
			 // ordinal 2 becomes ShortCode; a NULL ID reads as 0.
			 var a = new DistributionBoards
            {
                ID = reader[0] as int? ?? default(int),
                Description = reader[1].ToString(),
                ShortCode = reader[2].ToString()
            };  

			list.Add(a as T);
            

		}
	}
}
