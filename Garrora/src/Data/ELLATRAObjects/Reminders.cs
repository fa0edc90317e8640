/*
 * Loads every Reminders row into an instance of this class, one per reader row passed to
 * LoadSpecificData.
 */
using System;
using System.Collections.Generic;
using Core;
using static Core.Db;
using Garrora.Printing;
using System.Linq;

namespace Garrora.Data.ELLATRAObjects
{
	public class Reminders : ELLATRAConversionPropertyBase
	{

		public int ID { get; set; }
		public string Title { get; set; }
		public DateTime? DueDate { get; set; }
		public bool Enabled { get; set; }
		public bool Complete { get; set; }


		public override string GetDataQuery
		{
			get
			{
				return "Select ID, [Title], [DueDate], [Enabled], [Complete] From Reminders";
			}
		}

		public override string GetCountQuery
		{
			get
			{
				return "select count(id) from Reminders";
			}
		}

        public override void LoadSpecificData<T>(System.Data.Common.DbDataReader reader, List<T> list)
		{

			 // Enabled and Complete fall back to false when the column is NULL or not returned as
			 // a bool, and DueDate stays null for a NULL column. A missing flag therefore cannot
			 // be told apart from a stored false.
			 var a = new Reminders
            {
                ID = reader[0] as int? ?? default(int),
                Title = reader[1].ToString(),
                DueDate = reader[2] as DateTime?,
                Enabled = reader[3] as bool? ?? default(bool),
                Complete = reader[4] as bool? ?? default(bool)
            };  

			list.Add(a as T);
            

		}
	}
}
