/*
 * Builds a schedule-of-items window on a certificate from template rows in a Jet database file the
 * user picks. Process opens the file through OLE DB and reads the rows for one certificate type in
 * group, item and sub-item order. It lays each row out as a section with a label and, for some
 * item types, a multi-state button. Each button is bound to an integer property whose name comes
 * from GetPropertyName. All buttons share one lookup list, which GetScheduleOfItemsLookup finds on
 * the certificate or creates there on first use.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Windows.Forms;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;

namespace Garrora.CertificateBuilder.Core.Import
{
    public class DelphiScheduleOfItemsImport
    {
        public void Process(Certificate cert, int orignalCertTypeID)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Please open Orignal ELLATRA Database (Make sure its been updated to the latest schema)";
            // Nothing happens if the user cancels the dialog or the chosen file name is empty.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                string filename = openFileDialog.FileName;
                if (!string.IsNullOrEmpty(filename))
                {
                    using (OleDbConnection con = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0; Data source=\"" + filename + "\";Jet OLEDB:Database Password=\"YOUR_DATABASE_PASSWORD\""))
                    {
                        using (OleDbCommand com = con.CreateCommand())
                        {
                            // The certificate type id is formatted into the query as an integer.
                            // The ORDER BY sets the on-screen order, because each row is placed
                            // below the previous one.
                            com.CommandText = string.Format("Select * From ScheduleOfItemsInspectedTemplate Where CertTypeID = {0} Order By GroupNumber, ItemNumber, SubItemNumber", orignalCertTypeID);
                            // The window is attached to the certificate only after every row has
                            // been read, so an exception while opening or reading leaves the
                            // certificate without the window.
                            try
                            {
                                con.Open();
                                OleDbDataReader r = com.ExecuteReader();
                                const float labelLocationX = 0.5f;
                                const float buttonLocationX = 90f;
                                // Running vertical offset: each row is placed at the current
                                // value, which then grows by that row's height, so rows stack from
                                // top to bottom.
                                float locationY = 0;
                                var scrollWindow = new GarroraWindow();
                                scrollWindow.Title = "Schedule Of Items Tested";
                                // Every row goes into this single body section inside the window.
                                var bodyRow = new Section();
                                scrollWindow.Add(bodyRow);
                                while (r.Read())
                                {
                                    var row = new Section();
                                    row.LocationY = locationY;
                                    var label = new LabelControl();
                                    label.LocationX = labelLocationX;
                                    label.Text = r["Description"].ToString();
                                    row.Add(label);

                                    // Only item types 0 and 3 get an answer button; a null or
                                    // non-int ItemType reads as 0 through the nullable cast, so it
                                    // also gets one.
                                    if ((r["ItemType"] as int?).GetValueOrDefault() == 0 || (r["ItemType"] as int?).GetValueOrDefault() == 3)
                                    {
                                        var button = new MultiStateButton();
                                        button.LocationX = buttonLocationX;
                                        // For group "1", item "2" and sub-item "b)" the bound name
                                        // is "SOI_1_2_b".
                                        string name = GetPropertyName(r["GroupNumber"].ToString(), r["ItemNumber"].ToString(), r["SubItemNumber"].ToString());
                                        button.Binding.PropertyName = name;
                                        button.Binding.DataType = "INTEGER";
                                        // Every button names the same lookup; the first call adds
                                        // it to the certificate and later calls find it there.
                                        button.LookupDataSource = GetScheduleOfItemsLookup(cert, "SceduleOfItemsInspectedLookUps");
                                        row.Add(button);
                                    }
                                    locationY += row.Height;
                                    bodyRow.Add(row);
                                }
                                cert.CertificateWindow.Add(scrollWindow);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns defaultMSB as the lookup name in both branches. When no container of that name
        /// exists yet, it first adds one holding four key/value entries, so a later call with the
        /// same name finds it instead of adding another.
        /// </summary>
        public static string GetScheduleOfItemsLookup(Certificate activeCert, string defaultMSB)
        {
            CertifcatePropertyValueContainer foundSourceContainer = activeCert.PropertyValues.Find((CertifcatePropertyValueContainer o) => o.Name == defaultMSB);
            if (foundSourceContainer != null)
            {
                return foundSourceContainer.Name;
            }
            else
            {
                CertifcatePropertyValueContainer data = new CertifcatePropertyValueContainer{Name = defaultMSB};
                data.KeyValues = new List<CertificatePropertyValueContainer>();
                data.KeyValues.Add(new CertificatePropertyValueContainer{Key = "-", Value = "0"});
                data.KeyValues.Add(new CertificatePropertyValueContainer{Key = "Tick", Value = "1"});
                data.KeyValues.Add(new CertificatePropertyValueContainer{Key = "Cross", Value = "2"});
                data.KeyValues.Add(new CertificatePropertyValueContainer{Key = "N/A", Value = "4"});
                activeCert.PropertyValues.Add(data);
            }
            return defaultMSB;
        }

        /// <summary>
        /// Joins group and item as "SOI_group_item" and appends "_sub" only when a sub-item is
        /// given; "3", "1" and "" give "SOI_3_1".
        /// </summary>
        public static string GetPropertyName(string groupNumber, string itemNumber, string subItemNumber)
        {
            string name = "SOI" + "_" + groupNumber + "_" + itemNumber;
            if (!string.IsNullOrEmpty(subItemNumber))
            {
                // TrimEnd drops trailing spaces, then Trim(')') drops brackets at both ends; "a) "
                // gives "a)" after the first trim and "a" after the second, so order matters.
                name += "_" + subItemNumber.TrimEnd().Trim(')');
            }
            return name;
        }
    }
}
