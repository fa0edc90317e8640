/*
 * Records which product editions have run against the database as boolean global settings in the
 * "TOUCHEDBY" section. Each setting is keyed by the edition's major and minor flavour names joined
 * with a bar. IveBeenTouchedBy writes a flag, and the two HaveIBeenTouchedBy overloads read it
 * back. GetProductTouchDates lists the flagged editions by the date each setting row was added.
 * Only three combinations have keys; any other flavour pair is ignored on write and reads as
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;

namespace Garrora
{
    public class RunInfo
    {

        /// <summary>
        /// Holds only the major flavour name, used as a LIKE prefix so one query matches the key of
        /// every certification edition.
        /// </summary>
        static readonly string CERTIFICATE = string.Format("{0}", Core.eMajorFlavour.CertificationSuite);                       // IS CERTIFICATION AT ALL
        /// <summary>
        /// Enum values format as their member names, so this key is
        /// "CertificationSuite|Certification_ELLATRA".
        /// </summary>
        static readonly string CERTIFICATE_NICIEC = string.Format("{0}|{1}", Core.eMajorFlavour.CertificationSuite, Core.eMinorFlavour.Certification_ELLATRA);
        static readonly string CERTIFICATE_GENERIC = string.Format("{0}|{1}", Core.eMajorFlavour.CertificationSuite, Core.eMinorFlavour.Certification_Generic);
        static readonly string GARRORA4 = string.Format("{0}|{1}", Core.eMajorFlavour.GarroraServices, Core.eMinorFlavour.g4);

        /// <summary>
        /// Returns false when GARRORA4_INIT_RUN is off, and for any combination that has no key.
        /// </summary>
        public static bool HaveIBeenTouchedBy(Core.eMajorFlavour major, Core.eMinorFlavour minor)
        {
            if (!TConst.GARRORA4_INIT_RUN)
            {
                //IF THIS SWITCH IS SET TO NOT RUN THEN ITS BEEN SWITCHED OFF SO DON'T CHECK
                return false;
            }

            // The inner switches have no default, so an unlisted minor flavour breaks out to the
            // final false.
            switch (major)
            {
                case Core.eMajorFlavour.CertificationSuite:
                    switch (minor)
                    {
                        case Core.eMinorFlavour.Certification_Generic: return TGlobalSetting.Read("TOUCHEDBY", CERTIFICATE_GENERIC, false);
                        case Core.eMinorFlavour.Certification_ELLATRA: return TGlobalSetting.Read("TOUCHEDBY", CERTIFICATE_NICIEC, false);
                    }
                    break;
                case Core.eMajorFlavour.GarroraServices:
                    switch (minor)
                    {
                        case Core.eMinorFlavour.g4: return TGlobalSetting.Read("TOUCHEDBY", GARRORA4, false);
                    }
                    break;
            }

            return false;
        }

        public static int HowManyProductsHaveTouchedMe()
        {
            if (HowManyTouches > 1)
            {
                return HowManyTouches;
            }

            // Counts every row in the section whatever its Value, so a flag stored as anything
            // other than "True" still counts.
            var dates = TBase.GetList<TGlobalSetting>(Sql.Format("select * from {0} where [Section] = '{1}' {!dad}", TGlobalSetting.DatabaseTableName, "TOUCHEDBY"));
            return dates.Count;
        }

        public static List<ProductTouchDates> GetProductTouchDates()
        {
            List<ProductTouchDates> returnVal = new List<ProductTouchDates>();
            // Loads all rows of the section once; each row can match at most one of the three keys
            // below.
            var dates = TBase.GetList<TGlobalSetting>(Sql.Format("select * from {0} where [Section] = '{1}' {!dad}", TGlobalSetting.DatabaseTableName, "TOUCHEDBY"));

            foreach (var item in dates)
            {
                if (item.Key == CERTIFICATE_NICIEC)
                {
                    // The comparison is exact and case-sensitive, so only a stored text of "True"
                    // produces an entry.
                    if (item.Value == "True")
                    {
                        returnVal.Add(new ProductTouchDates(Core.eMajorFlavour.CertificationSuite, Core.eMinorFlavour.Certification_ELLATRA, item.DateAdded));
                    }
                }

                if (item.Key == CERTIFICATE_GENERIC)
                {
                    if (item.Value == "True")
                    {
                        returnVal.Add(new ProductTouchDates(Core.eMajorFlavour.CertificationSuite, Core.eMinorFlavour.Certification_Generic, item.DateAdded));
                    }
                }

                if (item.Key == GARRORA4)
                {
                    if (item.Value == "True")
                    {
                        returnVal.Add(new ProductTouchDates(Core.eMajorFlavour.GarroraServices, Core.eMinorFlavour.g4, item.DateAdded));
                    }

                }
            }

            // Sorts ascending by the row's DateAdded, so the edition whose flag was written
            // earliest comes first.
            returnVal.Sort(
   delegate (ProductTouchDates a, ProductTouchDates b)
   {
       return a.TouchTime.CompareTo(b.TouchTime);
   }
            );

            return returnVal;
        }

        /// <summary>
        /// Sets the flag of a known edition to true without locking the setting; unlisted
        /// combinations write nothing. Nothing in this class sets a flag back to false.
        /// </summary>
        public static void IveBeenTouchedBy(Core.eMajorFlavour major, Core.eMinorFlavour minor)
        {

            switch (major)
            {
                case Core.eMajorFlavour.CertificationSuite:
                    switch (minor)
                    {
                        case Core.eMinorFlavour.Certification_Generic: TGlobalSetting.Write("TOUCHEDBY", CERTIFICATE_GENERIC, true, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); break;
                        case Core.eMinorFlavour.Certification_ELLATRA: TGlobalSetting.Write("TOUCHEDBY", CERTIFICATE_NICIEC, true, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); break;

                    }
                    break;
                case Core.eMajorFlavour.GarroraServices:

                    switch (minor)
                    {
                        case Core.eMinorFlavour.g4: TGlobalSetting.Write("TOUCHEDBY", GARRORA4, true, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); break;
                    }
                    break;
            }
        }

        /// <summary>
        /// A certification edition is matched by any key starting with its major name, with no
        /// GARRORA4_INIT_RUN check.
        /// </summary>
        public static bool HaveIBeenTouchedBy(Core.eMajorFlavour major)
        {
            switch (major)
            {
                case Core.eMajorFlavour.CertificationSuite:
                    // Unlike the other checks, this query filters on Key and Value only, not on
                    // Section, and gives true when at least one row matches.
                    return TBase.GetList<TGlobalSetting>(Sql.Format("SELECT * FROM {0} WHERE [Key] LIKE '{1}|%' AND [Value]='True' {!dad}", TGlobalSetting.DatabaseTableName, CERTIFICATE)).Count > 0;
                case Core.eMajorFlavour.GarroraServices:
                    return TGlobalSetting.Read("TOUCHEDBY", GARRORA4, false);

            }

            return false;
        }

        static int HowManyTouches = 0;

        /// <summary>
        /// Immutable record of one edition and the time its flag row was added; its properties are
        /// set only by the constructor.
        /// </summary>
        public class ProductTouchDates
        {
            public Core.eMinorFlavour Minor { get; private set; }
            public Core.eMajorFlavour Major { get; private set; }
            public DateTime TouchTime { get; private set; }

            public ProductTouchDates(Core.eMajorFlavour major, Core.eMinorFlavour minor, DateTime firstLook)
            {
                this.Major = major;
                this.Minor = minor;
                this.TouchTime = firstLook;
            }
        }
    }

}
