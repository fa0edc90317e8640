/*
 * Keeps the owner company's ID in a global setting and loads that company record on construction.
 * GetID and SetID read and write the setting, and the parameterless constructor uses GetID to
 * choose which record to read.
 */
#region references
using System;
using System.Collections.Generic;
using System.Data.Common;
using Core.Exceptions;
#endregion
namespace Garrora.Data
{
    public class TOwnerCompany : TCompany
    {
        private const string FILTER = "REQUIRED_SETTINGS";
        private const string KEY = "COMPANY_ID";

        private List<TContact> _AccountManagers;

        #region cached fields

        public bool AccountManagers_CACHED;

        #endregion
        #region UTILITY PROPERTIES
        #endregion
        #region STATIC FUNCTIONS

        public static int GetID()
        {
            int _id = 0;
            try
            {
                // Any failure reading or converting the setting is swallowed and leaves 0, which
                // the constructor treats as no owner company.
                _id = Convert.ToInt32(TGlobalSetting.Read(FILTER, KEY, "0"));
            }
            catch
            {
                //column will not be found if File Version is out of date
            }
            return _id;
        }

        public static void SetID(int value)
        {
            TGlobalSetting.Write(FILTER, KEY, value.ToString(), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
        }
        #endregion

        #region HIDDEN ACCESSORS

        #region constructors
        public TOwnerCompany()
        {
            ID = GetID();            
            // An ID of 0 or less skips the database read entirely.
            if (ID > 0)
            {
                try
                {
                    // A missing or draft record raises RecordNotFoundException, which is ignored,
                    // so construction still succeeds.
                    this.setReadOption(eReadOptions.AnyButDraft);
                    // this will throw an exception if the record isn't found or is set as a draft
                    ReadDatabase();
                }
                catch (RecordNotFoundException)
                {
                // ignore
                }
            }
        }
        #endregion
        #endregion

        public List<TContact> AccountManagers
        {
            get
            {
                // Recomputed from Contacts on every get; AccountManagers_CACHED is not consulted
                // here.
                _AccountManagers = Contacts.FindAll(t => t.AccountManager);
                return _AccountManagers;
            }
        }

        public static List<TOwnerCompany> GetList(string sql)
        {
            return new List<TOwnerCompany>(GetList<TOwnerCompany>(sql));
        }
    }
}
