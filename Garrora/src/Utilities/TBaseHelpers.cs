/*
 * Helpers that load data-layer records by ID, either by generic type or by a type name resolved at
 * run time. Several variants return null instead of throwing.
 */
using Garrora.Data;
using System;
using System.Reflection;
using System.Web;
using static Garrora.Data.TBase;

namespace Garrora.Utilities
{
	public class TBaseHelpers
	{

		public static T GetPopulated<T>(System.Int32 id)  where T: TBase, new() => GetPopulated<T>(id, eReadOptions.Active);


		/// <summary>
		/// The record is filled by Reload after setting ID, not through the ID constructor used by
		/// the other helpers.
		/// </summary>
		public static T GetPopulated<T>(System.Int32 id, TBase.eReadOptions readOption)  where T: TBase, new()
		{
			T item = new T();
			item.ID = id;
			item.Reload();

			return item;
		}

		/// <summary>
		/// Resolves the type by name as Garrora.Data.T{theType} in the Core assembly. Any failure,
		/// including an unknown name, gives null.
		/// </summary>
		public static TBase GetTBaseItem(String theType, Int32 id)
		{
			TBase retType = null;
			try
			{
				Assembly a = Assembly.Load("Core");
				String fullQualifiedClassString = String.Format("Garrora.Data.T{0}", theType);
				Type type = a.GetType(fullQualifiedClassString);
				// The type needs a public constructor taking an ID and read options. A missing
				// type, a failed read or any other exception leaves the result null.
				retType = (TBase)Activator.CreateInstance(type, id, TBase.eReadOptions.Active);
			}
			catch (Exception ex)
			{
			}
			return retType;
		}
		public static TBase GetTBaseItem(Type theType, Int32 id, TBase.eReadOptions readOptions = TBase.eReadOptions.Active)
		{
			TBase retType = null;
			try
			{
				retType = (TBase)Activator.CreateInstance(theType, id, readOptions);
			}
			catch (Exception ex)
			{
			}
			return retType;
		}


		public static T UnexceptionalGet<T>(Int32? id, TBase.eReadOptions readOptions = TBase.eReadOptions.Active) where T : TBase, new()
		{
			// A null, zero or negative id compares false here and returns null without a read;
			// failures during the read also return null.
			if (id >  0)
			{
				try
				{					
					return (T)Activator.CreateInstance(typeof(T), id, readOptions);
				}
				catch (Exception ex)
				{
					
				}
			}

			return null;
		}


		public static string GetItemType(Garrora.Interfaces.IItem item)
		{
			string itemType = "";
			// Only quote, job and sales-order items are recognised; any other item gives an empty
			// string.
			if (item is TQuoteItem)
				itemType = ((TQuoteItem)item).ItemType.ToString();
			else if (item is TJobItem)
				itemType = ((TJobItem)item).ItemType.ToString();
			else if (item is TSalesOrderItem)
				itemType = ((TSalesOrderItem)item).ItemType.ToString();

			return itemType;

		}

	}

	public class Th
	{

		/// <summary>
		/// Forwards unchanged to UnexceptionalGet with the same defaults.
		/// </summary>
		public static T ug<T>(Int32? id, TBase.eReadOptions readOptions = TBase.eReadOptions.Active) where T : TBase, new() => TBaseHelpers.UnexceptionalGet<T>(id, readOptions);
	

	
	}
}
