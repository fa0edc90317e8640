/*
 * Builds and caches, for one user, the items that user may use remotely, wrapping each in a
 * ReportOrTemplateContainer. The list is built lazily on first read of UserAvailibleItems: first
 * the records explicitly linked to the user, then, for service managers only, every stored report
 * whose template deserializes and matches an allowed report descriptor. GetWidgets,
 * GetTemplatesFor and GetReports each read that cached list and filter it by item type. The
 * wrapper class turns each item into display text for its type, description and report category.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Data.X.Amalgamation;
using Garrora.ReportClasses;

namespace Garrora.Remote
{
    public class GarroraRemoteuserContainer
    {
        /// <summary>
        /// Public cache flag: while true the list is returned as is; setting it to false makes the
        /// next read of UserAvailibleItems rebuild it from the database.
        /// </summary>
        public bool UserItems_CACHED;

        private List<ReportOrTemplateContainer> _UserItems; 

        public string DisplayName => User.DisplayName;
        public string RemoteType => User.RemoteFlavourAsString;

        public TUser User { get; private set; }

        /// <summary>
        /// A report qualifies only if the allowed list has an entry whose result type, search class
        /// and searchable field class all equal the template's descriptor, and that entry's result
        /// type derives from one of three base classes; a null template or no match gives false.
        /// </summary>
        private bool IncludeReport(TReportTemplate reportTemplate, List<ReportDescriptor> allowedReports)
        {
            bool ok = false;
            if (reportTemplate != null)
            {
                ok = false;
                // Find returns the first matching descriptor or null.
                var entry = allowedReports.Find(o => o.ResultObjectType == reportTemplate.reportDescriptor.ResultObjectType
                                                     && o.SearchClass == reportTemplate.reportDescriptor.SearchClass
                                                     && o.SearchableFieldClass == reportTemplate.reportDescriptor.SearchableFieldClass);
                if (entry != null)
                {

                    // IsSubclassOf is false for the base type itself, so a result type equal to
                    // XGenericSummaryReportBase, XBase or XABase is not included.
                    if (entry.ResultObjectType.IsSubclassOf(typeof(XGenericSummaryReportBase)))
                    {
                        return true;
                    }
                    if (entry.ResultObjectType.IsSubclassOf(typeof(XBase)))
                    {
                        return true;
                    }
                    if (entry.ResultObjectType.IsSubclassOf(typeof(XABase)))
                    {
                        return true;
                    }
                }
            }

            return ok;
        }

        public List<ReportOrTemplateContainer> UserAvailibleItems
        {
            get
            {
                // Built once per container; later reads, including from the Get methods below,
                // reuse the same list instance.
                if (!UserItems_CACHED)
                {
                    _UserItems = new List<ReportOrTemplateContainer>();

                    // Get the things the user has explictly been linked with
                    foreach (TLinker li in TLinker.GetList(User, TLinker.eLinkReason.UserToTemplateReport))
                    {
                        // Links to deleted or missing records are skipped so that no container
                        // wraps an object that cannot be read.
                        if (!TBase.RecordDeletedOrNotThere(li.Table2, li.ID2))
                        {
                            // The linked object may be a widget, print template or report; its
                            // table decides the type returned.
                            var o = Utils.ObjectFromTable(li.Table2, li.ID2, TBase.eReadOptions.Active);
                            var c = new ReportOrTemplateContainer(o, this);
                            _UserItems.Add(c);
                        }
                    }

                    // Is this a service manager  then also add in allowed reports, ie our personal USER REPORTS
                    if (User.EffectiveRemoteFlavour == TUser.eRemoteFlavour.ServiceManager)
                    {
                        // The database GUID and the allowed descriptor list are fetched once,
                        // outside the loop, and reused for every report.
                        var databaseGUID = Settings.System.Database_GUID;
                        var allowedReports = new TReportDescriptionList().GetAllowed();

                        foreach (TReport rep in TReport.GetList())
                        {
                            try
                            {             
                                // Only InvalidTemplateVersionException is swallowed; any other
                                // exception escapes with the cache flag still false, so the next
                                // read starts the build again from an empty list.
                                var template = TReportTemplate.Deserialize(rep.ReportData, false, databaseGUID);
                                if (IncludeReport(template, allowedReports))
                                {
                                    var c = new ReportOrTemplateContainer(rep, this);
                                    _UserItems.Add(c);
                                }
                            }
                            catch (InvalidTemplateVersionException )
                            {
                                // Its been upgraded, so dont show
                            }
                        }
                    }

                    // Set only after both passes finish, so a partly built list is never marked as
                    // cached.
                    UserItems_CACHED = true;
                }

                return _UserItems;
            }
        }

        // ==============================================================================================================
        //      Widgets
        // ==============================================================================================================

        public List<TWidget> GetWidgets()
        {
            var l = new List<TWidget>();

            foreach (var c in UserAvailibleItems)
            {
                if (c.BaseItem is TWidget)
                {
                    // A widget is kept if it has a nonzero CustomType or is not of the Custom
                    // type; a Custom widget with CustomType 0 is left out.
                    if (((TWidget)c.BaseItem).CustomType != 0 || ((TWidget)c.BaseItem).WidgetTypeAsEnum != TWidget.eWidgetType.Custom)
                    {
                        l.Add(c.BaseItem as TWidget);
                    }
                }
            }

            return l;
        }

        // =================================================================================================================
        //  Print Templates
        // =================================================================================================================

        public List<TPrintTemplate> GetTemplatesFor<T>() where T :TBase, new()
        {
            // A throwaway instance of T is created only to read its print table name, which is why
            // T needs a parameterless constructor.
            var s = new T().PrintDatabaseTableName;

            var l = new List<TPrintTemplate>();

            foreach (var c in UserAvailibleItems)
            {
                if (c.BaseItem is TPrintTemplate)
                {
                    // Only templates whose Type string equals T's print table name are returned.
                    if (((TPrintTemplate)c.BaseItem).Type == s)
                        l.Add(c.BaseItem as TPrintTemplate);
                }
            }

            return l;
        }


        // =================================================================================================================
        //  Reports
        // =================================================================================================================

        public List<TReport> GetReports()
        {
            var l = new List<TReport>();

            foreach (var c in UserAvailibleItems)
            {
                if (c.BaseItem is TReport)
                {
                    l.Add(c.BaseItem as TReport);
                }
            }

            return l;
        }
        /// <summary>
        /// Always returns null; the user's reports come from GetReports.
        /// </summary>
        public List<TReport> Reports { get { return null; } }

        /// <summary>
        /// The user is stored as given; DisplayName and RemoteType read from it on each access.
        /// </summary>
        public GarroraRemoteuserContainer(TUser user)
        {
            User = user;
        }
    }

    /// <summary>
    /// Wraps one widget, print template or report for display, keeping a link back to the user
    /// container that produced it.
    /// </summary>
    public class ReportOrTemplateContainer
    {
        public string Type
        {
            get
            {
                if (BaseItem != null)
                {
                    // Checks run in a fixed order and the first matching type wins; any other
                    // type, or a null item, falls through to "Unknown".
                    if (BaseItem is TPrintTemplate )
                    {
                        return "Print Template";
                    }
                    if (BaseItem is TReport)
                    {
                        return "Report";
                    }
                    if (BaseItem is TWidget)
                    {
                        return "Dashboard Widget" ;
                    }

                }

                return "Unknown";
            }
        }
        public string Description
        {
            get
            {
                if (BaseItem != null)
                {
                    if (BaseItem is TPrintTemplate)
                    {
                        return ((TPrintTemplate)BaseItem).Description;
                    }
                    if (BaseItem is TReport)
                    {
                        return ((TReport)BaseItem).ReportDescription;
                    }
                    if (BaseItem is TWidget)
                    {
                        return ((TWidget)BaseItem).Title;
                    }

                }

                // Returned for a null item or a type other than the three above.
                return "Unkown";
            }
        }

        public string ReportCategory
        {
            get
            {
                // Only reports carry a category; every other item gives an empty string.
                if (BaseItem != null && BaseItem is TReport)
                {
                    return ((TReport) BaseItem).ReportCategory;
                }

                return string.Empty;
            }
        }

        public TBase BaseItem { get; private set; }

        public GarroraRemoteuserContainer User { get; private set; }

        /// <summary>
        /// Stores both references as given, with no null check.
        /// </summary>
        public ReportOrTemplateContainer(TBase Base, GarroraRemoteuserContainer user)
        {
            User = user;
            BaseItem = Base;
        }
    }
}
