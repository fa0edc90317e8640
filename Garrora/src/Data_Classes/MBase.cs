/*
 * Copies the current reader row into this object's properties by matching each descriptor's name
 * to a column; a property whose column is missing or whose value cannot be set is left unchanged.
 */
using System.ComponentModel;
using System.Data.Common;

namespace Garrora.Data_Classes
{
	public abstract class MBase
	{
		public void Read(DbDataReader reader, PropertyDescriptorCollection PDC)
		{
			foreach (PropertyDescriptor pd in PDC)
			{
				try
				{
					int index = reader.GetOrdinal(pd.Name);
					if (index >= 0)
					{
						if (pd.PropertyType.IsEnum)
						{
							// Enum columns may hold either a number or a member name, and numeric
							// text is tried first.
							int i = -1;
							string text = reader.GetValue(index)?.ToString() ?? "";
							if (int.TryParse(text, out i))
							{
								pd.SetValue(this, System.Enum.Parse(pd.PropertyType, i.ToString()));
							}
							else
							{
								pd.SetValue(this, System.Enum.Parse(pd.PropertyType, text));
							}
						}
						else
						{
							var value = reader.GetValue(index);
							// DBNull leaves the property at its existing value.
							if (value != System.DBNull.Value)
							{
								pd.SetValue(this, value);
							}
						}
					}
				}
				catch (System.Exception)
				{
				}
			}
			return;
		}
	}
}
