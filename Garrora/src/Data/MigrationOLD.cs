/*
 * Copies records from one database connection to another by temporarily switching the shared
 * TContext.Current.DbConfig.CurrentConnectionSpec between the source and target specs. Run reports
 * sections through the section callback and calls CopyUsersAndGroups and then CopyCompanies. Each
 * copy method reads a list while on the source spec, reports per-item progress through the item
 * callback, and on the target spec calls Add(false), the ReadyForInsert helpers and Update on
 * every object. Each copy method restores the connection spec it found on entry once its loop
 * ends. The ReadyForInsert helpers set IDs to -1, null the address links and mark objects changed,
 * walking a company's addresses, contacts, jobs and job items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Data
{
    public class MigrationOLD
    {
        // Delegates and events
        public delegate void MigrationCallback(int currentCount, int maxCount, string message);
        /// <summary>
        /// Used only for section progress. Run passes the zero-based section index and
        /// TOTAL_SECTIONS as the maximum.
        /// </summary>
        public delegate void SectionCallback(int currentCount, int maxCount, string message);
        /// <summary>
        /// Per-record progress target. Every copy loop checks it for null before calling, so
        /// leaving it unset disables item progress.
        /// </summary>
        private MigrationCallback _callback;
        private SectionCallback _sectionCallback;

        /// <summary>
        /// Write-only, so callers can attach a handler but cannot read it back.
        /// </summary>
        public MigrationCallback Feedback { set { _callback = value; } }
        public SectionCallback SectionFeedback { set { _sectionCallback = value; } }

        private string _CopyFrom;
        private string _CopyTo;
        /// <summary>
        /// Run reports indexes 0, 1 and 2 against this value, so the final "END" call arrives as 2
        /// of 2.
        /// </summary>
        private const int TOTAL_SECTIONS = 2;

        public MigrationOLD(string copyFrom, string copyTo)
        {
            _CopyFrom = copyFrom;
            _CopyTo = copyTo;
        }

        /// <summary>
        /// Sections run in a fixed order: users and groups, then companies. The post-increment
        /// passes the value before adding one, so the three calls report 0, 1 and 2.
        /// </summary>
        public void Run()
        {
            int section = 0;
            updateSection(section++, "Users and Groups");
            CopyUsersAndGroups();

            updateSection(section++, "Customers, Contacts and Addresses");
            CopyCompanies();

            updateSection(section++, "END");
        }

        /// <summary>
        /// Does nothing when no section handler is attached.
        /// </summary>
        private void updateSection(int i, string s)
        {
            if (_sectionCallback != null)
                _sectionCallback(i, TOTAL_SECTIONS, s);
        }

        /// <summary>
        /// For each company, the source is read on _CopyFrom and the insert is done on _CopyTo. The
        /// spec is switched back to the source at the top of every iteration because the previous
        /// iteration left it on the target.
        /// </summary>
        public void CopyCompanies()
        {
            // The caller's spec is saved here and put back after the loop.
            String currConnSpec = TContext.Current.DbConfig.CurrentConnectionSpec;
            TContext.Current.DbConfig.CurrentConnectionSpec = _CopyFrom;

            TCompany com;
            List<TCompany> comList = TCompany.GetList();

            // The maximum is the last index rather than the count: 5 companies report 0..4 against
            // 4. An empty list reports (0, -1, "") and the loop body never runs.
            int maxCount = comList.Count() - 1;

            if (_callback != null)
                _callback(0, maxCount, "");

            for (int currentCount = 0; currentCount < comList.Count; currentCount++)
            {
                com = comList[currentCount];

                if (_callback != null)
                    _callback(currentCount, maxCount, com.DisplayName);

                TContext.Current.DbConfig.CurrentConnectionSpec = _CopyFrom;
                // DeepRead runs while still on the source, before CompanyReadyForInsert walks the
                // Addresses, Jobs and contact collections.
                com.DeepRead();
                // The ID has to be captured here because CompanyReadyForInsert sets com.ID to -1.
                int id = com.ID;
                CompanyReadyForInsert(com);
                // Builds a second instance from the saved ID on the source connection and calls
                // Unlock on it.
                new TCompany(id, TBase.eReadOptions.Active).Unlock();
                // Only the Add and Update calls below run against the target.
                TContext.Current.DbConfig.CurrentConnectionSpec = _CopyTo;
                com.Add(false);
                com.Update();
            }
            TContext.Current.DbConfig.CurrentConnectionSpec = currConnSpec;
        }

        /// <summary>
        /// Runs the six copies in this order, so users and groups are added before staff,
        /// privileges and aliases.
        /// </summary>
        public void CopyUsersAndGroups()
        {
            CopyUsers();
            CopyGroup();
            CopyStaff();
            CopyUserPriv();
            CopyGroupPriv();
            CopyUserAlias();
        }

      

        /// <summary>
        /// Unlike CopyCompanies, ReadyForInsert runs after Add(false) and before Update. There is
        /// no DeepRead.
        /// </summary>
        private void CopyUsers()
        {
            String currConnSpec = TContext.Current.DbConfig.CurrentConnectionSpec;
            TContext.Current.DbConfig.CurrentConnectionSpec = _CopyFrom;

            TUser obj;
            List<TUser> collection = TUser.GetList();

            int maxCount = collection.Count() - 1;

            if (_callback != null)
                _callback(0, maxCount, "");

            for (int currentCount = 0; currentCount < collection.Count; currentCount++)
            {
                obj = collection[currentCount];

                if (_callback != null)
                    _callback(currentCount, maxCount, obj.DisplayName);

                TContext.Current.DbConfig.CurrentConnectionSpec = _CopyFrom;
               
                TContext.Current.DbConfig.CurrentConnectionSpec = _CopyTo;
                obj.Add(false);
               
                // Sets the ID to -1 and marks the user changed, between Add and Update.
                ReadyForInsert(obj);
                obj.Update();
            }
            TContext.Current.DbConfig.CurrentConnectionSpec = currConnSpec;
        }

        /// <summary>
        /// The list is read once on the source. The spec is then switched to the target a single
        /// time for the whole loop, because nothing in the loop reads from the source.
        /// </summary>
        private void CopyStaff()
        {
            String currConnSpec = TContext.Current.DbConfig.CurrentConnectionSpec;
            TContext.Current.DbConfig.CurrentConnectionSpec = _CopyFrom;

            TStaff obj;
            List<TStaff> collection = TStaff.GetList();

            int maxCount = collection.Count() - 1;

            if (_callback != null)
                _callback(0, maxCount, "");

            // Stays on the target until the restore after the loop.
            TContext.Current.DbConfig.CurrentConnectionSpec = _CopyTo;
            for (int currentCount = 0; currentCount < collection.Count; currentCount++)
            {
                obj = collection[currentCount];

                if (_callback != null)
                    _callback(currentCount, maxCount, obj.DisplayName);

                obj.Add(false);
                ReadyForInsert(obj);
                obj.Update();

               
            }
            TContext.Current.DbConfig.CurrentConnectionSpec = currConnSpec;
        }

        /// <summary>
        /// Same pattern as CopyStaff. Progress text comes from ToString because no DisplayName is
        /// used for groups.
        /// </summary>
        private void CopyGroup()
        {
            String currConnSpec = TContext.Current.DbConfig.CurrentConnectionSpec;
            TContext.Current.DbConfig.CurrentConnectionSpec = _CopyFrom;

            TGroup obj;
            List<TGroup> collection = TGroup.GetList();

            int maxCount = collection.Count() - 1;

            if (_callback != null)
                _callback(0, maxCount, "");

            TContext.Current.DbConfig.CurrentConnectionSpec = _CopyTo;
            for (int currentCount = 0; currentCount < collection.Count; currentCount++)
            {
                obj = collection[currentCount];

                if (_callback != null)
                    _callback(currentCount, maxCount, obj.ToString());

                obj.Add(false);
                ReadyForInsert(obj);
                obj.Update();
            }
            TContext.Current.DbConfig.CurrentConnectionSpec = currConnSpec;
        }

        /// <summary>
        /// Same pattern as CopyGroup: read on the source, then Add, reset and Update each item on
        /// the target.
        /// </summary>
        private void CopyUserPriv()
        {
            String currConnSpec = TContext.Current.DbConfig.CurrentConnectionSpec;
            TContext.Current.DbConfig.CurrentConnectionSpec = _CopyFrom;

            TUserPriv obj;
            List<TUserPriv> collection = TUserPriv.GetList();

            int maxCount = collection.Count() - 1;

            if (_callback != null)
                _callback(0, maxCount, "");

            TContext.Current.DbConfig.CurrentConnectionSpec = _CopyTo;
            for (int currentCount = 0; currentCount < collection.Count; currentCount++)
            {
                obj = collection[currentCount];

                if (_callback != null)
                    _callback(currentCount, maxCount, obj.ToString());

                obj.Add(false);
                ReadyForInsert(obj);
                obj.Update();
            }
            TContext.Current.DbConfig.CurrentConnectionSpec = currConnSpec;
        }

        /// <summary>
        /// Same pattern as CopyGroup.
        /// </summary>
        private void CopyGroupPriv()
        {
            String currConnSpec = TContext.Current.DbConfig.CurrentConnectionSpec;
            TContext.Current.DbConfig.CurrentConnectionSpec = _CopyFrom;

            TGroupPriv obj;
            List<TGroupPriv> collection = TGroupPriv.GetList();

            int maxCount = collection.Count() - 1;

            if (_callback != null)
                _callback(0, maxCount, "");

            TContext.Current.DbConfig.CurrentConnectionSpec = _CopyTo;
            for (int currentCount = 0; currentCount < collection.Count; currentCount++)
            {
                obj = collection[currentCount];

                if (_callback != null)
                    _callback(currentCount, maxCount, obj.ToString());

                obj.Add(false);
                ReadyForInsert(obj);
                obj.Update();
            }
            TContext.Current.DbConfig.CurrentConnectionSpec = currConnSpec;
        }

        /// <summary>
        /// Same pattern as CopyGroup. It runs last in CopyUsersAndGroups.
        /// </summary>
        private void CopyUserAlias()
        {
            String currConnSpec = TContext.Current.DbConfig.CurrentConnectionSpec;
            TContext.Current.DbConfig.CurrentConnectionSpec = _CopyFrom;

            TUserAlias obj;
            List<TUserAlias> collection = TUserAlias.GetList();

            int maxCount = collection.Count() - 1;

            if (_callback != null)
                _callback(0, maxCount, "");

            TContext.Current.DbConfig.CurrentConnectionSpec = _CopyTo;
            for (int currentCount = 0; currentCount < collection.Count; currentCount++)
            {
                obj = collection[currentCount];

                if (_callback != null)
                    _callback(currentCount, maxCount, obj.ToString());

                obj.Add(false);
                ReadyForInsert(obj);
                obj.Update();
            }
            TContext.Current.DbConfig.CurrentConnectionSpec = currConnSpec;
        }



        

        /// <summary>
        /// Children are prepared before the company itself: the main address, every address in
        /// Addresses, then every job. Each address in turn prepares its contacts.
        /// </summary>
        private void CompanyReadyForInsert(TCompany c)
        {
            AddressReadyForInsert(c.MainAddress);
            foreach (TAddress a in c.Addresses)
                AddressReadyForInsert(a);
            foreach (TJob j in c.Jobs)
                JobReadyForInsert(j);
            ReadyForInsert(c);
        }
        /// <summary>
        /// Includes job items flagged deleted, so those are reset too.
        /// </summary>
        private void JobReadyForInsert(TJob j)
        {
            foreach (TJobItem i in j.JobItems_IncludingDeleted)
                ReadyForInsert(i);
            ReadyForInsert(j);
        }

        /// <summary>
        /// Prepares the contact's own address and then resets the contact.
        /// </summary>
        private void ContactReadyForInsert(TContact c)
        {
            AddressReadyForInsert(c.Address);
            ReadyForInsert(c);
        }
        /// <summary>
        /// Clears CompanyID and ContactID before resetting the address. Every contact hanging off
        /// the address is prepared as well.
        /// </summary>
        private void AddressReadyForInsert(TAddress a)
        {
            a.CompanyID = null;
            a.ContactID = null;

            foreach (TContact c in a.Contacts)
                ContactReadyForInsert(c);

            ReadyForInsert(a);
        }
        /// <summary>
        /// Common last step for every object: ID 42 becomes -1 and SomethingChanged becomes true.
        /// </summary>
        private void ReadyForInsert(TBase o)
        {
            o.ID = -1;
            o.SomethingChanged = true;
        }

    }

}
