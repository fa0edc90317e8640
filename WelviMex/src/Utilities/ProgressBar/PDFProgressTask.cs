/*
 * Runs as a ProgressTaskBase. DoWork walks the certificate list in order, adds one report entry
 * per certificate under a result type, and reports the running count to progress.
 * PostCompleteAction then opens whatever the Successful entries point at. The target passed to
 * PrintService depends on compressed and useTempFolder, and the zip at path is built up one PDF at
 * a time as each one is made.
 */
using Garrora.Data;
using Garrora.Data_Classes.X.Interfaces;
using Garrora.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WelviMex.Controls_and_Objects.Services;

namespace WelviMex.Utilities.ProgressBar
{
    /// <summary>
    /// Makes a PDF of each certificate through PrintService.GeneratePDFFile. With compressed the
    /// PDFs are made in the temp folder and put into the zip at path; otherwise each PDF goes to
    /// the temp folder (useTempFolder) or to path, which is a file name or a folder. Locked
    /// certificates and those whose template is missing are reported, not printed.
    /// </summary>
    public class PDFProgressTask<T> : ProgressTaskBase where T : IXCertificateData
    {
        /// <summary>
        /// The generator's result is compared with this exact text to tell a missing template apart
        /// from a file path.
        /// </summary>
        private const string NoSchemaResult = "Error cannot find the schema template";

        private readonly IProgress<int> progress;
        private readonly List<T> certificates;
        private readonly string path;
        private readonly bool compressed;
        private readonly bool useTempFolder;

        public PDFProgressTask(IProgress<int> progress, List<T> certificates, string path, bool compressed, bool useTempFolder)
        {
            this.progress = progress;
            this.certificates = certificates;
            this.path = path;
            this.compressed = compressed;
            this.useTempFolder = useTempFolder;
        }

        protected override void DoWork(ProgressReport report)
        {
            Zipper zipper = new Zipper();
            bool zipStarted = false;
            int done = 0;

            foreach (T certificate in certificates)
            {
                // done + 1 is the position shown; for example, the third of ten certificates reads
                // "Creating PDF 3 of 10".
                ReportProgress(string.Format("Creating PDF {0} of {1} ({2})", done + 1, certificates.Count, certificate.CertificateReference), "Generating PDF Files");

                ProgressInformation info = new ProgressInformation()
                {
                    DisplayText = certificate.CertificateReference,
                    ObjectID = certificate.ID,
                    ObjectType = typeof(TCertificateData),
                    Path = ""
                };

                // A locked certificate is reported and skipped, but it still counts toward the
                // progress below.
                if (certificate.Locked)
                {
                    report.Add(ProgressReport.eReportType.CertificateIsLocked, info);
                }
                else
                {
                    string generated = "";
                    try
                    {
                        // An empty string is passed when zipping or using the temp folder, and
                        // path otherwise. Any exception becomes an empty result, which is reported
                        // as Unknown below.
                        generated = PrintService.GeneratePDFFile(certificate.ID, compressed || useTempFolder ? "" : path);
                    }
                    catch (Exception)
                    {
                        generated = "";
                    }

                    // Results are told apart in this order: the no-schema text first, then
                    // anything empty or not an existing file, then success.
                    if (generated == NoSchemaResult)
                    {
                        report.Add(ProgressReport.eReportType.NoSchemaFound, info);
                    }
                    else if (string.IsNullOrEmpty(generated) || !File.Exists(generated))
                    {
                        report.Add(ProgressReport.eReportType.Unknown, info);
                    }
                    else if (compressed)
                    {
                        // The first call passes zipStarted as false and later calls pass true, so
                        // the zip at path is begun once and then added to; every zipped entry's
                        // Path is the zip itself.
                        zipper.addFileToZip(generated, path, zipStarted, false);
                        zipStarted = true;
                        info.Path = path;
                        report.Add(ProgressReport.eReportType.Successful, info);
                    }
                    else
                    {
                        info.Path = generated;
                        report.Add(ProgressReport.eReportType.Successful, info);
                    }
                }

                // Counted after every outcome, so progress reaches certificates.Count even when
                // some certificates fail.
                done++;
                progress?.Report(done);
            }
        }

        /// <summary>
        /// Opens what was made: the zip or the single PDF, else the folder the PDFs went to.
        /// </summary>
        public override void PostCompleteAction()
        {
            // With no report the list is empty, so nothing is opened.
            List<ProgressInformation> made = Report == null ? new List<ProgressInformation>() : Report.Results[ProgressReport.eReportType.Successful];
            string target = null;

            // One distinct path means a zip or a single PDF, which is opened itself. Several PDFs
            // open the folder of the first one, so ten PDFs written to one folder open that
            // folder. With none made, target stays null.
            if (made.Select(o => o.Path).Distinct().Count() == 1)
            {
                target = made[0].Path;
            }
            else if (made.Count > 0)
            {
                target = Path.GetDirectoryName(made[0].Path);
            }

            // The target is opened only if it exists, whether it is a file or a folder.
            if (!string.IsNullOrEmpty(target) && (File.Exists(target) || Directory.Exists(target)))
            {
                Process.Start(target);
            }
        }
    }
}
