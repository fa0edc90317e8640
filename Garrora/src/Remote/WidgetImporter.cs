/*
 * Imports widget templates embedded in the executing assembly as stored reports and widgets. The
 * constructor snapshots existing widgets. Run collects every byte-array entry from resource sets
 * whose name contains Widgets and parses each with TWidgetTemplate.Load. It then either refreshes
 * the titles of widgets matched by UID, or inserts a report and widget for each template whose
 * report bytes match no existing widget.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using Garrora.Data;
using System.Resources;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;
using Garrora.ReportClasses;

namespace Garrora.Remote
{
    class WidgetImporter
    {
        /// <summary>
        /// Snapshot taken once in the constructor. InsertWidget does not add to it, so lookups
        /// during Run see only widgets that existed beforehand.
        /// </summary>
        private List<TWidget> Widgets;

        public WidgetImporter()
        {
            this.Widgets = TWidget.GetList();
        }

        public void Run(bool updateNames = false)
        {
            var Assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var ResourceNames = Assembly.GetManifestResourceNames();
            var Templates = new List<TWidgetTemplate>();

            foreach (var r in ResourceNames)
            {
                // Compiled .resx resources have manifest names ending in .resources, and
                // ResourceManager takes the base name, so the suffix is cut off.
                if (r.EndsWith(".resources") && r.Contains("Widgets"))
                {
                    var Manager = new ResourceManager(r.Replace(".resources", ""),
                                  Assembly);

                    // With createIfNotExists and tryParents both true, a culture with no resources
                    // of its own falls back through its parents to the neutral set.
                    var resourceSet = Manager.GetResourceSet(
                       CultureInfo.CurrentCulture, true, true);

                    foreach (DictionaryEntry res in resourceSet)
                    {
                        var Stream = res.Key;
                        var BytesObj = res.Value;

                        // Only byte[] entries are parsed; templates that Load returns as null are
                        // dropped.
                        if (BytesObj != null && BytesObj is Byte[])
                        {
                            TWidgetTemplate Template = TWidgetTemplate.Load(BytesObj as Byte[]);

                            if (Template != null)
                            {
                                Templates.Add(Template);
                            }
                        }
                    }
                }
            }

            foreach (var Template in Templates)
            {
                // The modes never overlap. With updateNames true, matched widgets only get new
                // titles and nothing is inserted; with false, only missing templates are inserted.
                if (updateNames)
                {
                    var found = GetWidgetByUID(Template.UID);

                    if (found != null)
                    {
                        try
                        {
                            found.Title = Template.Title;
                            // Update runs only when the title change marked the widget as changed.
                            // Any exception is swallowed so the loop carries on.
                            if (found.SomethingChanged) found.Update();
                        }
                        catch
                        {

                        }
                    }
                }

                if (!updateNames && !DoesReportDataExist(Template))
                {
                    InsertWidget(Template);
                }
            }
        }

        /// <summary>
        /// Presence is decided by report content, not UID. Widgets without a report or ReportData
        /// are skipped, and a match needs identical bytes.
        /// </summary>
        private bool DoesReportDataExist(TWidgetTemplate tempalte)
        {
            var Reports = Widgets.FindAll(o => o.Report != null && o.Report.ReportData != null);

            foreach(var R in Reports)
            {
                if (ByteEquals(tempalte.ReportData, R.Report.ReportData))
                {
                    return true;
                }
            }
            return false;

        }

        TWidget GetWidgetByUID(string UID)
        {
            return Widgets.Find(o => o.UID == UID);
        }
        /// <summary>
        /// Compares lengths first, then each byte: {1,2} against {1,3} differs at the second byte.
        /// Both arrays must be non-null.
        /// </summary>
        static bool ByteEquals(byte[] a, byte[] b)
        {
            int n = a.Length;
            if (n != b.Length)
            {
                return false;
            }
            for (int i = 0; i < n; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The report is added and updated first, so that Report.ID holds a value for the widget's
        /// ReportID. Any exception in either step is swallowed.
        /// </summary>
        void InsertWidget(TWidgetTemplate Template)
        {
            try
            {
                var Report = new TReport()
                {
                    IsWidget = true,
                    ReportData = Template.ReportData,
                    ReportDescription = Template.Title,
                    ReportCategory = "Remote Widgets"
                };

                Report.Add();
                Report.Update();

                var Widget = new TWidget()
                {
                    Title = Template.Title,
                    ReportID = Report.ID,
                    HexColour = Template.HexColour,
                    WidgetType = Template.WidgetType,
                    ValueType = Template.ValueType,
                    CustomTypeID = Template.CustomTypeID,
                    ShowChart = true,
                    ShowResultList = true,
                    UID = Template.UID
                };

                Widget.Add();
                Widget.Update();
            }
            catch
            {

            }
        }
    }
}
