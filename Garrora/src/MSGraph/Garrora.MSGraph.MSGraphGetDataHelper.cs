/*
 * Works out, for each scheduling record a sync caller holds, the latest time that record or the
 * rows it depends on were changed, so the caller can tell which items need sending again. The list
 * overload splits the records by exact runtime type. For each supported type it either reads each
 * record's own DateModified or, on SQL Server, takes the date span the records cover and calls the
 * generic overload, which queries the database and keeps the latest date among the joined rows.
 * The result is keyed by type and then by ID, and FindChangedDateForItem reads single items back
 * from it. Both query paths read database settings and run SQL through TContext.Current.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.MSGraph
{
	public static class MSGraphGetDataHelper
	{
		/// <summary>
		/// Returns the changed date for the object, based on the dictionary that was previously built by GetDataThatHasChanged
		/// </summary>
		public static DateTime? FindChangedDateForItem(Data.TBase item, Dictionary<Type, Dictionary<Int32, DateTime>> results)
		{
			// The lookup uses the exact runtime type, so an item whose type was never added, or
			// whose ID is not in that type's map, gets null rather than an exception.
			if (results.ContainsKey(item.GetType()) == false)
				return null;

			if (results[item.GetType()].ContainsKey(item.ID) == false)
				return null;

			// For example, a TJob with ID 42 whose map holds 42 → 5 March returns 5 March.
			return results[item.GetType()][item.ID];
		}

		/// <summary>
		/// This method builds a dictionary, per type, of the ids of the supplied records and the date each one was last changed.
		/// On SQL Server the dates are worked out from the database, including the records they are attached to
		/// </summary>
		public static Dictionary<Type, Dictionary<Int32, DateTime>> GetDataThatHasChanged(List<Data.TBase> currentData)
		{
			// This flag selects the date source for every type except diaries: database queries on
			// SQL Server, otherwise each record's own DateModified.
			bool useTsql = (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer);

			//Contains a list of type, id and date changed
			Dictionary<Type, Dictionary<Int32, DateTime>> results = new Dictionary<Type, Dictionary<int, DateTime>>();

			// FindAll compares exact types, so instances of derived classes fall into no group.
			List<Data.TBase> diary = currentData.FindAll(e => e.GetType() == typeof(Data.TDiary));
			{
				// Diary dates always come from the records in memory, and the entry is added even
				// when the list holds no diaries, giving an empty inner map; ToDictionary throws
				// if two diaries share an ID.
				results.Add(typeof(Data.TDiary), diary.ToDictionary(d => d.ID, d=>d.DateModified));
			}

			//Engineer Planning
			List<Data.TBase> engineerPlanning = currentData.FindAll(e => e.GetType() == typeof(Data.TEngineerPlanning));
			if (engineerPlanning.Count > 0)
			{
				// The query window runs from the earliest start to the latest end plus one second;
				// starts of 09:00 and 10:00 with ends of 11:00 and 12:30 give 09:00 to 12:30:01.
				DateTime? startDate = engineerPlanning.Cast<Data.TEngineerPlanning>().Select(e => e.StartDate).Min();
				DateTime? endDate = engineerPlanning.Cast<Data.TEngineerPlanning>().Select(e => e.EndDate).Max().AddSeconds(1);

				// If either bound is missing, the type is left out of the results, so
				// FindChangedDateForItem returns null for those items.
				if (startDate.HasValue && endDate.HasValue)
				{
					if (useTsql)
					{
						// The database result holds every row inside the window, so it can include
						// IDs that were not in currentData.
						results.Add(typeof(Data.TEngineerPlanning), GetDataThatHasChanged<Data.TEngineerPlanning>(startDate.Value, endDate.Value));
					}
					else
					{
						results.Add(typeof(Data.TEngineerPlanning), engineerPlanning.ToDictionary(d => d.ID, d => d.DateModified));
					}
				}
			}

			List<Data.TBase> job = currentData.FindAll(e => e.GetType() == typeof(Data.TJob));
			if (job.Count > 0)
			{
				DateTime? startDate = job.Cast<Data.TJob>().Select(e => e.StartDate).Min();
				// The null-conditional call means a null latest end date leaves the window open,
				// and the HasValue check below then skips jobs.
				DateTime? endDate = job.Cast<Data.TJob>().Select(e => e.EndDate).Max()?.AddSeconds(1);

				if (startDate.HasValue && endDate.HasValue)
				{
					if (useTsql)
					{
						results.Add(typeof(Data.TJob), GetDataThatHasChanged<Data.TJob>(startDate.Value, endDate.Value));
					}
					else
					{
						results.Add(typeof(Data.TJob), job.ToDictionary(d => d.ID, d => d.DateModified));
					}
				}
			}

			List<Data.TBase> absenceStaff = currentData.FindAll(e => e.GetType() == typeof(Data.TStaffAbsent));
			if (absenceStaff.Count > 0)
			{
				DateTime? startDate = absenceStaff.Cast<Data.TStaffAbsent>().Select(e => e.AbsentDate).Min();
				DateTime? endDate = absenceStaff.Cast<Data.TStaffAbsent>().Select(e => e.AbsentDate).Max().AddSeconds(1);

				if (startDate.HasValue && endDate.HasValue)
				{
					if (useTsql)
					{
						results.Add(typeof(Data.TStaffAbsent), GetDataThatHasChanged<Data.TStaffAbsent>(startDate.Value, endDate.Value));
					}
					else
					{
						results.Add(typeof(Data.TStaffAbsent), absenceStaff.ToDictionary(d => d.ID, d => d.DateModified));
					}
				}
			}

			List<Data.TBase> vacationStaff = currentData.FindAll(e => e.GetType() == typeof(Data.TStaffVacation));
			if (vacationStaff.Count > 0)
			{
				DateTime? startDate = vacationStaff.Cast<Data.TStaffVacation>().Select(e => e.VacationDate).Min();
				DateTime? endDate = vacationStaff.Cast<Data.TStaffVacation>().Select(e => e.VacationDate).Max().AddSeconds(1);

				if (startDate.HasValue && endDate.HasValue)
				{
					if (useTsql)
					{
						results.Add(typeof(Data.TStaffVacation), GetDataThatHasChanged<Data.TStaffVacation>(startDate.Value, endDate.Value));
					}
					else
					{
						results.Add(typeof(Data.TStaffVacation), vacationStaff.ToDictionary(d => d.ID, d => d.DateModified));
					}
				}
			}

			List<Data.TBase> furloughStaff = currentData.FindAll(e => e.GetType() == typeof(Data.TStaffFurloughPeriod));
			if (furloughStaff.Count > 0)
			{
				DateTime? startDate = furloughStaff.Cast<Data.TStaffFurloughPeriod>().Select(e => e.StartDate).Min();
				DateTime? endDate = furloughStaff.Cast<Data.TStaffFurloughPeriod>().Select(e => e.EndDate).Max().AddSeconds(1);

				if (startDate.HasValue && endDate.HasValue)
				{
					if (useTsql)
					{
						results.Add(typeof(Data.TStaffFurloughPeriod), GetDataThatHasChanged<Data.TStaffFurloughPeriod>(startDate.Value, endDate.Value));
					}
					else
					{
						results.Add(typeof(Data.TStaffFurloughPeriod), furloughStaff.ToDictionary(d => d.ID, d => d.DateModified));
					}
				}
			}

			return results;
		}

		/// <summary>
		/// Generates a list of Id's and dates of data that has changed
		/// </summary>
		public static Dictionary<Int32, DateTime> GetDataThatHasChanged<T>(DateTime startDate, DateTime endDate) where T : Data.TBase
		{
			Dictionary<Int32, DateTime> retval = new Dictionary<Int32, DateTime>();

			// The DateModified of this setting row, when present, becomes the lowest date reported
			// for planning and job rows.
			List<Data.TGlobalSetting> options = Data.TBase.GetList<Data.TGlobalSetting>(Data.Sql.Format("select * from [GlobalSetting] where [Section]='REMOTE2' and [Key]='RemoteURL' {!dad}"));
			DateTime? lastLink = null;
			if (options.Count > 0)
				lastLink = options[0].DateModified;

			//Get the SQL String for a each TBase class type
			if ((typeof(T)) == typeof(Data.TEngineerPlanning))
			{
				// The inner joins drop planning rows that lack a matching job, company or contact,
				// so those IDs are absent from the result.
				string sql = "select EP.ID, EP.DateModified, J.DateModified, C.DateModified, Con.DateModified from((EngineerPlanning as EP Inner Join Job as J on J.ID = EP.ForeignID) inner join Company as C on C.ID = J.CompanyID) inner join Contact as Con on Con.ID = EP.ContactID Where EP.StartDate >= {0} and EP.EndDate <= {1}";

				foreach (var result in Data.Sql.ExecuteSQLGetTuples<Int32, DateTime, DateTime, DateTime, DateTime>(TContext.Current, Data.Sql.Format(sql, TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate), TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate))))
				{
					// Keeps the latest of the planning, job, company and contact dates; 1, 4, 2
					// and 3 March give 4 March.
					DateTime value = result.Item2;
					if (value < result.Item3)
						value = result.Item3;

					if (value < result.Item4)
						value = result.Item4;

					if (value < result.Item5)
						value = result.Item5;

					//Make sure the latest sync is our minimum
					if (lastLink != null && lastLink.Value > value)
						value = lastLink.Value;

					// Dictionary.Add throws if the query returns the same ID twice.
					retval.Add(result.Item1, value);
				}
			}
			else if ((typeof(T)) == typeof(Data.TJob))
			{
				// The left joins keep jobs that have no planning or contact, and MAX folds the
				// dates of every contact planned on the job into one value; the fifth column is a
				// constant NULL and is not read.
				string sql = "select J.ID, J.DateModified, C.DateModified, MAX(CT.DateModified), NULL from(Job as J left join EngineerPlanning as EP on J.ID = EP.ForeignID and EP.ForeignTable = '[Job]' left join Contact as CT on CT.ID = EP.ContactID inner join Company as C on C.ID = J.CompanyID) Where J.StartDate >= {0} and J.EndDate <= {1} GROUP BY J.ID, J.DateModified, C.DateModified";

				foreach (var result in Data.Sql.ExecuteSQLGetTuples<Int32, DateTime, DateTime, DateTime?, DateTime?>(TContext.Current, Data.Sql.Format(sql, TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate), TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate))))
				{
					DateTime value = result.Item2;
					if (value < result.Item3)
						value = result.Item3;

					// Item4 is null when no contact is linked through planning, so only the job
					// and company dates count.
					if (result.Item4 != null)
					{
						if (value < result.Item4.Value)
							value = result.Item4.Value;
					}

					//Make sure the latest sync is our minimum
					if (lastLink != null && lastLink.Value > value)
						value = lastLink.Value;

					retval.Add(result.Item1, value);
				}
			}
			else if ((typeof(T)) == typeof(Data.TStaffAbsent))
			{
				// The staff absence, vacation and furlough branches apply no setting floor, so
				// their dates come only from the record and its contact.
				string sql = "select SA.ID, SA.DateModified, C.DateModified from StaffAbsent as SA inner join Contact as C on C.ID = SA.ContactID where SA.AbsentDate >= {0} and SA.AbsentDate <= {1}";

				foreach (var result in Data.Sql.ExecuteSQLGetTuples<Int32, DateTime, DateTime>(TContext.Current, Data.Sql.Format(sql, TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate), TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate))))
				{
					DateTime value = result.Item2;
					if (value < result.Item3)
						value = result.Item3;

					retval.Add(result.Item1, value);
				}
			}
			else if ((typeof(T)) == typeof(Data.TStaffVacation))
			{
				string sql = "select SV.ID, SV.DateModified, C.DateModified from StaffVacation as SV inner join Contact as C on C.ID = SV.ContactID where SV.VacationDate >= {0} and SV.VacationDate <= {1}";

				foreach (var result in Data.Sql.ExecuteSQLGetTuples<Int32, DateTime, DateTime>(TContext.Current, Data.Sql.Format(sql, TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate), TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate))))
				{
					DateTime value = result.Item2;
					if (value < result.Item3)
						value = result.Item3;

					retval.Add(result.Item1, value);
				}
			}
			else if ((typeof(T)) == typeof(Data.TStaffFurloughPeriod))
			{
				// The ID returned is the period's, and the dates come from the period, the parent
				// furlough and its contact.
				string sql = "select P.ID, CASE WHEN P.DateModified > SF.DateModified THEN P.DateModified ELSE SF.DateModified END, C.DateModified from StaffFurlough as SF inner join StaffFurloughPeriod P on SF.ID = P.FurloughID inner join Contact as C on C.ID = SF.ContactID where P.StartDate >= {0} and P.EndDate <= {1}";

				// The query has already picked the later of the period and furlough dates into
				// Item2, so only the contact date is compared here.
				foreach (var result in Data.Sql.ExecuteSQLGetTuples<Int32, DateTime, DateTime>(TContext.Current, Data.Sql.Format(sql, TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate), TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate))))
				{
					DateTime value = result.Item2;
					if (value < result.Item3)
						value = result.Item3;

					retval.Add(result.Item1, value);
				}
			}
			else if ((typeof(T)) == typeof(Data.TDiary))
			{
				// Diaries report only their own DateModified, with no joins and no floor.
				string sql = "select ID, DateModified from Diary where Start >= {0} and End <= {1}";

				foreach (var result in Data.Sql.ExecuteSQLGetTuples<Int32, DateTime>(TContext.Current, Data.Sql.Format(sql, TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate), TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate))))
				{
					DateTime value = result.Item2;

					retval.Add(result.Item1, value);
				}
			}

			// If T matches none of the branches, an empty dictionary is returned.
			return retval;
		}
	}
}
