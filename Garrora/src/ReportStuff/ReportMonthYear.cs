/*
 * Wraps an optional date cut down to the first day of its month, so equality, ordering and display
 * treat every day of a month as one value. A null date displays as an empty string and sorts
 * before any real date.
 */
namespace Garrora.ReportStuff;

using System;
using System.Collections;
using System.Collections.Generic;

public class ReportMonthYear : IComparable, IComparer
{
	private DateTime? _date;
	public DateTime? Date
	{
		get
		{
			return this._date;
		}
	}
	/// <summary>
	/// For example, 17 March 14:30 becomes 1 March at midnight, because the time of day is dropped.
	/// A null input leaves _date null.
	/// </summary>
	public ReportMonthYear(DateTime? date)
	{
		if (date.HasValue)
		{
			this._date = new DateTime?(new DateTime(date.Value.Year, date.Value.Month, 1));
		}
	}
	public override string ToString()
	{
		if (!this._date.HasValue)
		{
			return "";
		}
		return this._date.Value.ToString("MMM yyyy");
	}
	public override bool Equals(object obj)
	{
		if (obj is ReportMonthYear)
		{
			return ((ReportMonthYear)obj).Date == this.Date;
		}
		return false;
	}
	public int CompareTo(object o)
	{
		return this.Compare(this, o);
	}
	/// <summary>
	/// Both arguments are cast to ReportMonthYear, so any other type throws InvalidCastException.
	/// When both are null they compare as 0; when only one is null it ranks lower.
	/// </summary>
	public int Compare(object a, object b)
	{
		DateTime? date = ((ReportMonthYear)a)._date;
		DateTime? date2 = ((ReportMonthYear)b)._date;
		if (!(date == null & date2 == null))
		{
			if (date == null || date2 == null)
			{
				if (!(date == null))
				{
					return 1;
				}
				return -1;
			}
			else
			{
				if (date.Value.Ticks == date2.Value.Ticks)
				{
					return 0;
				}
				if (date.Value.Ticks < date2.Value.Ticks)
				{
					return -1;
				}
				return 1;
			}
		}
		return 0;
	}
	public override int GetHashCode()
	{
		// Date returns _date, so the same value is hashed twice. Instances that are equal under
		// Equals always give equal hashes.
		return (unchecked(-2136392509 * -1521134295) + EqualityComparer<DateTime?>.Default.GetHashCode(this._date)) * -1521134295 + EqualityComparer<DateTime?>.Default.GetHashCode(this.Date);
	}
}
