using Core;
using Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.VisualBasic;
using Garrora.Data;
using Garrora.Interfaces;

namespace Garrora.Data
{
    /// <summary>
    /// A TStaff object is a subtype of TContact that represents a member of staff - for example, as used in the Engineering Planning diary.
    /// Not that it doesn't have a WHERE member of staff - all records are in one pool just like the ContactName class
    /// </summary>
    public class TStaff : TContact, IChksum
    {
        /// <summary>
        /// Virtual function overridden to handle inserting info. Called when the clear/insert defaults options are performed.
        /// </summary>
        public static new void InsertDefaults()
        {
        }

        /// <summary>
        /// A new instance is built on every access, so callers can change the one they get without
        /// affecting later ones.
        /// </summary>
        public static TStaff EmptyStaffContact => new TStaff() { FirstName = @"Clear", Surname = @"Contact.." };


        /// <summary>
        /// Blank constructor
        /// </summary>
        public TStaff() : base()
        {
        }

        /// <summary>
        /// New instance defaults to no locking and auditing!
        /// </summary>
        /// <param name="id">An existing ID to create an object for, if none specified a new object will be created</param>
        public TStaff(int id, TBase.eReadOptions readOption) : base()
        {
            ID = id;
            setReadOption(readOption);
            // Zero and negative IDs skip the database read and leave the object unloaded.
            if (ID > 0)
            {
                ReadDatabase();
            }
        }


        /// <summary>
        /// Returns a List of contacts but created as staff - note a bizarre situation isn't protected from - the staff created in a list
        /// can have a duff contactID depending on their origins (TStaff vs TContact) 
        /// </summary>
        /// <returns></returns>
        public static List<TContact> GetStaffAsContacts()
        {
            return GetStaffAsContacts(false);
        }

        /// <summary>
        /// Returns a List of contacts but created as staff - note a bizarre situation isn't protected from - the staff created in a list
        /// can have a duff contactID depending on their origins (TStaff vs TContact) 
        /// </summary>
        /// <returns></returns>
        public static List<TContact> GetStaffAsContacts(bool includeNolongerEmployed = false)
        {
            // Staff are the contacts held against the owner company, so this depends on
            // TOwnerCompany.GetID returning the current owner.
            List<TContact> allstaff = GetList(TOwnerCompany.GetID(), null);
            if (!includeNolongerEmployed)
            {
                // FindAll returns a new list, so callers can change the result without affecting
                // allstaff.
                return allstaff.FindAll(o => !o.NoLongerEmployed);
            }
            else
            {
                return allstaff;
            }
        }

        public static List<TStaff> GetList()
        {
            // Every contact is read again by ID, so the cost grows with one database read per
            // staff member.
            return GetList(TOwnerCompany.GetID(), null).ConvertAll(o => new TStaff(o.ID, eReadOptions.AnyButDraft));
        }

        public static List<TStaff> GetStaffBirthDays(DateTime startDate, DateTime endDate)
        {
            List<TStaff> allTheStaff = TStaff.GetList();
            // Only staff who are still employed and whose first birthday on or after the start
            // date falls by the end date are returned (29 February falls on the 28th in other years).
            return allTheStaff.FindAll(s =>
            {
                if (s.NoLongerEmployed || !s.DOB.HasValue) return false;
                DateTime birthday = s.DOB.Value.AddYears(startDate.Year - s.DOB.Value.Year);
                if (birthday < startDate.Date) birthday = s.DOB.Value.AddYears(startDate.Year - s.DOB.Value.Year + 1);
                return birthday <= endDate;
            });
        }

        /// <summary>
        /// Like the other variants this function returns a pool of member of staff, but filtering by those allocated to a job, and staff planning file - note a bug in this
        /// filter may result in duplicate entries
        /// </summary>
        /// <param name="jobID"></param>
        /// <returns></returns>
        public static List<TStaff> GetListForJob(int jobID)
        {
            // The join can return one row per planning entry, so a contact planned on a job more
            // than once appears once for each entry.
            string SQLTEXT = Sql.Format(
                  "select {0}.* from {0} " // ContactName
                  + @"inner join {1} on {1}.ContactID = {0}.ID " // TEngineerPlanning
                  + @"where {1}.ForeignID = {2} AND {1}.[ForeignTable] = '{3}' "
                  + @"and {0}.[__Draft] = {false} "
                  + @"and {1}.[__Draft] = {false} "
                  + @"and {0}.[Deleted] = {false} "
                  + @"and {1}.[Deleted] = {false} "
                  , TContact.DatabaseTableName, TEngineerPlanning.DatabaseTableName, jobID, TJob.DatabaseTableName);

            List<TContact> staffassignedtojob = TContact.GetListSQL(SQLTEXT);
            // Each contact is re-read by ID as a TStaff, which costs one further database read per
            // row returned.
            return staffassignedtojob.ConvertAll(o => new TStaff(o.ID, eReadOptions.AnyButDraft));
        }


        /// <summary>
        /// Returns the first match for a specific forename and surname in fullname
        /// </summary>
        /// <param name="fullname"></param>
        /// <returns></returns>
        public static TStaff FindPerson(string fullname)
        {
            // Splitting on single spaces means "Ann Marie Smith" compares "Ann" with FirstName and
            // "Marie" with Surname, and a double space yields an empty second part.
            string[] names = fullname.Split(' ');
            // A single word, or an empty string, cannot supply both a forename and a surname, so
            // no lookup is attempted and the caller gets null.
            if (names.Length < 2)
            {
                return null;
            }
            // Only the first two parts are compared and the first match in list order wins, so two
            // staff sharing a forename and surname resolve to whichever GetList returns first.
            return GetList().Find(o => (o.FirstName == names[0]) && (o.Surname == names[1]));
        }
    }
}
