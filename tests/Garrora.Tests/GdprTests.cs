/*
 * Anonymising a customer company removes all of its address lines from the company export,
 * including a site address that was saved and then changed. ExportText writes the export to a
 * temporary workbook and joins the text of its zip entries into one string. The test saves the
 * company and its site, checks that both versions of the site line are exported, and runs the
 * anonymisation through GDPRWorker. It then runs the process directly with an unknown ID and an
 * abort request, and checks the audit and the export again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Garrora.Data;
using Garrora.GDPR;
using Xunit;

namespace Garrora.Tests
{
    [Collection("Database")]
    public class GdprTests
    {
        public GdprTests(NewDatabase db)
        {
        }

        /// <summary>
        /// An .xlsx workbook is a zip of XML parts, so joining the text of every entry gives one
        /// string the test can search without parsing the workbook. The finally block deletes the
        /// file even when the export or the read throws.
        /// </summary>
        private static string ExportText(int companyID)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            try
            {
                GDPROpenXMLHelper.Export(GDPROpenXMLHelper.eExport.Company, companyID, file, Core.eMajorFlavour.Certification, Core.eMinorFlavour.NoFlavour);
                string text = "";
                using (ZipArchive zip = ZipFile.OpenRead(file))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        using (StreamReader reader = new StreamReader(entry.Open()))
                            text += reader.ReadToEnd();
                    }
                }
                return text;
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AnonymisedCustomersExportHoldsNoneOfItsAddresses()
        {
            TCompany company = new TCompany();
            company.Add();
            company.CompanyName = "Forge " + Guid.NewGuid().ToString("N").Substring(0, 6);
            company.Customer = true;
            // Addresses[0] is used straight after Add, so the test relies on Add giving a new
            // company a first address.
            company.Addresses[0].MainAddress = true;
            company.Addresses[0].Line1 = "1 Foundry Street";
            company.Update();

            // A second site added in the address book, then changed in its own window: the first
            // save stays as a saved copy.
            TAddress site = new TAddress();
            company.AddAddress(site);
            site.Add();
            site.Description = "Depot";
            site.Line1 = "9 Wharf Road";
            company.Update();
            site = new TAddress(site.ID, TBase.eReadOptions.Active);
            site.Line1 = "10 Wharf Road";
            site.Update();
            // Both site lines must be found here, or the DoesNotContain checks at the end would
            // pass even if the export left out the site.
            string before = ExportText(company.ID);
            Assert.Contains("9 Wharf Road", before);
            Assert.Contains("10 Wharf Road", before);

            // Either event sets the signal, so the wait ends however the worker finishes. If 60000
            // ms pass first, WaitOne returns false and the assert fails.
            ManualResetEvent done = new ManualResetEvent(false);
            GDPRWorker worker = new GDPRWorker();
            worker.Done += (s, e) => done.Set();
            worker.Aborted += (s, e) => done.Set();
            worker.Start(new GDPRCompanyAnonymisationProcess(new List<int> { company.ID }));
            Assert.True(done.WaitOne(60000));
            // Again, after an ID no longer found, with Abort asked for while the last item runs:
            // the run still reports its end, and the audit names the company that was anonymised.
            bool ended = false;
            WorkerData data = new WorkerData();
            // The first callback sets Abort once e.Position reaches 2. Both of the other callbacks
            // set ended, so the test accepts either way of reporting the end.
            new GDPRCompanyAnonymisationProcess(new List<int> { int.MaxValue, company.ID }).Run((s, e) => data.Abort = e.Position == 2, (s, e) => ended = true, (s, e) => ended = true, data);
            Assert.True(ended);
            Assert.Equal(company.ID, Sql.ExecuteGetFirstValue(Sql.Format("select max([TableID]) from {0} where [Message] = 'GDPRAnon'", TAudit.DatabaseTableName)));

            string export = ExportText(company.ID);
            // "Wharf Road" matches both the first save ("9 Wharf Road") and the changed one ("10
            // Wharf Road").
            Assert.DoesNotContain("Foundry Street", export);
            Assert.DoesNotContain("Wharf Road", export);
        }
    }
}
