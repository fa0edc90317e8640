/*
 * Loads the schedule-of-items answers recorded for certificates and pairs each answer with its
 * item template, so that a certificate's answers can be looked up by property name.
 * ScheduleOfItemsHelper.GetData reads all answer rows and all template rows and joins them on the
 * answer's ItemID and the template's ID. It keeps only answers whose template has ItemType 0 or 3,
 * in a static list shared by every caller. GetValuesForCert filters that list down to one
 * certificate, and PropertyName works only once GetData has attached a template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Garrora.CertificateBuilder.Core.Import;
using Garrora.Data;

namespace WelviMex.Importing_and_Converting.Conversion.Certificates.CertificateMain
{
    public class ScheduleOfItemsHelper
    {
        /// <summary>
        /// Static cache shared by all calls. GetData clears and refills this same list instance, so
        /// a list returned earlier also changes when a refresh runs.
        /// </summary>
        static List<ScheduleOfItemValues> AllScheduleOfItems = new List<ScheduleOfItemValues>();
        public static List<ScheduleOfItemValues> GetData(IConnectionSpec connection, bool forceRefresh = false)
        {
            // The cache is reused only when it has entries. If the ItemType filter keeps no rows,
            // every call reads both tables again.
            if (AllScheduleOfItems != null && AllScheduleOfItems.Count > 0 && forceRefresh == false)
                return AllScheduleOfItems;

            // Answers are loaded before templates, and the templates are attached to them in the
            // loop below.
            List<ScheduleOfItemValues> items = ScheduleOfItemValues.GetAllScheduleOfItemsTemplates(connection);
            List <ScheduldeOfItemTemplates> templates = ScheduldeOfItemTemplates.GetAllScheduleOfItemsTemplates(connection);

            foreach (ScheduleOfItemValues value in items)
            {
                // Find returns null when no template matches, and the item-type check below then
                // skips that item.
                value.template = templates.Find(t => t.ID == value.ItemID);
            }
            AllScheduleOfItems.Clear();
            foreach (var item in items)
            {
                if (item.template != null && (item.template.ItemType == 0 || item.template.ItemType == 3))
                    AllScheduleOfItems.Add(item);
            }
            return AllScheduleOfItems;

        }

        /// <summary>
        /// Returns a new dictionary on each call holding one certificate's cached answers, keyed by
        /// PropertyName. A certificate with no answers gives an empty dictionary. Two answers for
        /// the same certificate with the same property name make Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public static Dictionary<string, ScheduleOfItemValues> GetValuesForCert(int certID, IConnectionSpec connection, bool forceRefresh = false)
        {
            var items = GetData(connection, forceRefresh);
            Dictionary<string, ScheduleOfItemValues> soiCertItems = new Dictionary<string, ScheduleOfItemValues>();
            foreach (var item in items)
            {
                if (item.CertID == certID)
                    soiCertItems.Add(item.PropertyName, item);
            }
            return soiCertItems;
        }
    }

    /// <summary>
    /// Template row for one schedule item. GetData matches its ID against
    /// ScheduleOfItemValues.ItemID, and its GroupNumber, ItemNumber and SubItemNumber feed
    /// PropertyName.
    /// </summary>
    public class ScheduldeOfItemTemplates
    {
        public int ID { get; set; }
        public int CertTypeID { get; set; }
        public int GroupNumber { get; set; }
        public int ItemNumber { get; set; }
        public string SubItemNumber { get; set; }
        public int ItemType { get; set; }
        public bool Outcome { get; set; }
        public bool Location { get; set; }
        public bool LocalRemote { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Opens its own connection from the spec, maps every row to a template, and closes the
        /// connection in the finally block whether or not the read succeeds.
        /// </summary>
        public static List<ScheduldeOfItemTemplates> GetAllScheduleOfItemsTemplates(IConnectionSpec connection)
        {

            List<ScheduldeOfItemTemplates> schedules = new List<ScheduldeOfItemTemplates>();

            using (System.Data.Common.DbConnection conn = DBHelpers.SetUpConnection(connection))
            {
                conn.Open();

                using (var cmd = conn.CreateCommand())
                {
                    // Reads every template row. A failed query is passed on to the caller.
                    cmd.CommandText = "Select * From ScheduleOfItemsInspectedTemplate";
                    cmd.CommandType = CommandType.Text;


                    try
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            schedules = DBHelpers.DataReaderMapToList<ScheduldeOfItemTemplates>(reader);
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    finally
                    {
                        conn.Close();

                    }
                }

            }
            return schedules;
        }
    }
    /// <summary>
    /// One recorded answer for a schedule item on a certificate. The loader does not fill template;
    /// it stays null until GetData sets it.
    /// </summary>
    public class ScheduleOfItemValues
    {
        public int ID { get; set; }
        public int CertID { get; set; }
        public int ItemID { get; set; }
        public int Outcome { get; set; }

        public ScheduldeOfItemTemplates template { get; set; }

        /// <summary>
        /// Reading this while template is still null throws NullReferenceException. GetData's
        /// filter ensures that every cached item has a template.
        /// </summary>
        public string PropertyName => DelphiScheduleOfItemsImport.GetPropertyName(template.GroupNumber.ToString(), template.ItemNumber.ToString(), template.SubItemNumber);

        /// <summary>
        /// Opens its own connection, maps each row to a ScheduleOfItemValues, and closes the
        /// connection in finally. A failed query is rethrown to the caller.
        /// </summary>
        public static List<ScheduleOfItemValues> GetAllScheduleOfItemsTemplates(IConnectionSpec connection)
        {

            List<ScheduleOfItemValues> schedules = new List<ScheduleOfItemValues>();

            using (System.Data.Common.DbConnection conn = DBHelpers.SetUpConnection(connection))
            {
                conn.Open();

                using (var cmd = conn.CreateCommand())
                {
                    // Rows whose CertID is 0 or less are never loaded, so they never reach the
                    // cache.
                    cmd.CommandText = "Select * From ScheduleOfItemsInspected Where CertID > 0";
                    cmd.CommandType = CommandType.Text;


                    try
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            schedules = DBHelpers.DataReaderMapToList<ScheduleOfItemValues>(reader);
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    finally
                    {
                        conn.Close();

                    }
                }

            }
            return schedules;
        }
    }
}
