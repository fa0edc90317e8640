/*
 * Runs a SQL query and turns each row into a new T, filling it through MBase.Read with T's
 * properties except those marked NonDBProperty. GetList maps every row; GetSingle maps only the
 * first and returns null when there is none.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Core;

namespace Garrora.Data_Classes
{
	public class MDBGetter<T> where T : MBase, new()
	{
		private DbDataReader dr;
		private PropertyDescriptorCollection GetProperties()
		{
			var result = TypeDescriptor.GetProperties(typeof(T));
			List<PropertyDescriptor> propds = new List<PropertyDescriptor>();
			foreach (PropertyDescriptor prop in result)
			{
				if (prop.Attributes.OfType<NonDBProperty>().Count() == 0)
				{
					propds.Add(prop);
				}
			}
			return new PropertyDescriptorCollection(propds.ToArray());
		}

		public T GetSingle(string sql)
		{
			var tempResults = GetListSql(sql, 1);
			if (tempResults.Count > 0)
			{
				return tempResults[0];
			}
			return null;
		}

		public List<T> GetList(string sql)
		{
			return GetListSql(sql, -1);
		}

		/// <summary>
		/// A count of -1 means no limit; otherwise rows beyond count are not mapped. For example,
		/// count 1 maps the first row, x becomes 1, and the check on the next row breaks the loop.
		/// </summary>
		private List<T> GetListSql(string sql, int count)
		{
			List<T> itemList = new List<T>();

			using (MConenctionInfo info = new MConenctionInfo(sql))
			{
				info.Connection.Open();

				if (info.Connection.State == ConnectionState.Open)
				{
					dr = info.Command.ExecuteReader();
					PropertyDescriptorCollection PDC = GetProperties();
					int x = 0;
					while (dr.Read())
					{
						if (count != -1 && x == count)
						{
							break;
						}

						T item = new T();
						item.Read(dr, PDC);
						itemList.Add(item);
						x++;
					}
				}
			}
			return itemList;

		}
	}
}
