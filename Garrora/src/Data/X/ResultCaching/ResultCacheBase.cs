/*
 * Gives result caches a static timer that marks maintenance as due once per 120-second window, and
 * a reflection helper that reads named properties on each item of a list.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Data.X.ResultCaching
{
	public class ResultCacheBase
	{
		protected const int MAINTENANCE_SECONDS = 120;
		protected static DateTime? _nextMaintenance = null;

		/// <summary>
		/// The first read only starts the timer and returns false; a read after the deadline moves
		/// it 120 seconds on and returns true.
		/// </summary>
		protected static bool MaintenanceNeeded
		{
			get
			{
				if (_nextMaintenance == null)
				{
					_nextMaintenance = DateTime.Now.AddSeconds(MAINTENANCE_SECONDS);
				}
				else if (_nextMaintenance < DateTime.Now)
				{
					_nextMaintenance = DateTime.Now.AddSeconds(MAINTENANCE_SECONDS);
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Fakes a getter on all properties, possible triggering a Sql hit
		/// </summary>
		protected static void HitGetters<T>(List<string> requiredProperties, List<T> list)
		{
			// Names that match no property are dropped here, so the item loop below skips them.
			var propertyNames = new Dictionary<string, System.Reflection.PropertyInfo>();
			foreach (var prop in requiredProperties)
			{
				if (!propertyNames.ContainsKey(prop))
				{
					var result = typeof(T).GetProperty(prop);
					if (result != null) propertyNames.Add(prop, result);
				}
			}

			foreach (var item in list)
			{
				foreach (var prop in requiredProperties)
				{
					if (propertyNames.ContainsKey(prop))
					{
						propertyNames[prop].GetValue(item, null);
					}
				}
			}
		}
	}
}
