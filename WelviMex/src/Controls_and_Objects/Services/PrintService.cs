/*
 * Produces certificate output by pairing stored certificate data with a certificate definition and
 * passing it to the shared certificate printer, one at a time or as a batch, with a WPF preview
 * window as the preview callback. The PDF path starts from a database record id. It rebuilds the
 * certificate from its verified template JSON and fills it from the saved property map. It then
 * picks a stamped or draft print mode, settles an output path and calls the application's output
 * service. File names come from a format string whose {{Property}} tokens are read from the
 * certificate data by reflection.
 */
using Garrora;
using Garrora.CertificateBuilder.Core;
using static Garrora.CertificateBuilder.Core.Application.ApplicationCommon;
using Garrora.CertificateBuilder.Core.Print;
using Garrora.Data;
using static Garrora.Printing.PrintEngine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using WelviMex.Controls_and_Objects.Models;
using WelviMex.Controls_and_Objects.Services;
using WelviMex.Views.Print;
using CertificateCore = Garrora.CertificateBuilder.Core.CertificateCore;
namespace WelviMex.Controls_and_Objects.Services
{
    public class PrintService
    {
        #region Printing
        /// <summary>
        /// Uses the configured print template unless the print mode carries a non-blank template of
        /// its own. The output mode, target file and generation events go straight through to
        /// CertificatePrinter.Output.
        /// </summary>
        public OutputReport Output(Certificate Certificate, TCertificateData CertificateData, eOutputMode outmode, string OutputFileNameLocation = "", CertificatePrintMode mode = null, PrintEngineOutputGenerationEvent generationEvents = null)
        {
            var template = Certificate.Configuration.PrintTemplateFilename;
            if (mode != null && !String.IsNullOrWhiteSpace(mode.Template))
                template = mode.Template;

            var pc = new CertificationPrintableCertificate(CertificateData, false, ActivationModel.GetRegistrationStatus() == eRegistrationStatus.Registered, template, Certificate, OutputFileNameLocation);
            // Any preview the printer asks for is shown through ShowPreviewWPF.
            pc.PreviewHandler = new OnShowPrintPreviewHandler(ShowPreviewWPF);
            pc.Mode = mode;

            return CertificatePrinter.Output(Certificate, pc, outmode, OutputFileNameLocation, generationEvents);

        }

        /// <summary>
        /// Certificates and CertificateDatas are paired by position, so CertificateDatas needs at
        /// least as many entries as Certificates, or indexing throws ArgumentOutOfRangeException.
        /// Every item is printed in WYSIWYG mode with the same preview handler, with no print mode
        /// and no output file.
        /// </summary>
        public OutputReport OutputBatch(List<Certificate> Certificates, List<TCertificateData> CertificateDatas)
        {



            int increment = 0;
            List<IPrintCertificate> certList = new List<IPrintCertificate>();
            foreach (Certificate cert in Certificates)
            {
                var pc = new CertificationPrintableCertificate(CertificateDatas[increment], App.ApplicationContainer.ApplicationMode == eApplicationMode.Device, ActivationModel.GetRegistrationStatus() == eRegistrationStatus.Registered, cert.Configuration.PrintTemplateFilename, Certificates[increment], string.Empty);
                increment++;
                certList.Add(pc);
            }

            return CertificatePrinter.OutputBatch(certList, eOutputMode.WYSIWYG, new OnShowPrintPreviewHandler(ShowPreviewWPF));




        }
        /// <summary>
        /// Shows the preview modally, so this call returns only when the window closes. A
        /// Win32Exception from showing the dialog is written to the remote audit without notifying
        /// the user and is not rethrown.
        /// </summary>
        private  void ShowPreviewWPF(Garrora.Printing.PrintPreviewContainer ppc)
        {
            PrintPreview p = new PrintPreview(ppc);
            p.Closing += FrmPrintPreview_Closing;
            try
            {
                p.ShowDialog();
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                TAudit.RemoteWrite(TConst.eRemoteAuditType.ExceptionNoNotification, ex, TContext.Current, "");
            }
        }
        /// <summary>
        /// Cancels printing when the preview window closes and unhooks itself from that window.
        /// </summary>
        private void FrmPrintPreview_Closing(object sender, CancelEventArgs e)
        {
            var frmPp = sender as PrintPreview;
            frmPp.CancelPrint();
            frmPp.Closing -= FrmPrintPreview_Closing;
        }
        #endregion

        #region Name All docuements

            /// <summary>
            /// Resolves a dotted path one public property at a time: "A.B.C" splits once into "A"
            /// and "B.C", reads A from src and recurses on the rest. A null source, a null name or
            /// a property missing from the runtime type gives null, and that null carries through
            /// the rest of the chain.
            /// </summary>
            public static object GetPropertyValue(object src, string propName)
        {
            if (src == null || propName == null) return null;

            if (propName.Contains("."))
            {
                var temp = propName.Split(new char[] { '.' }, 2);
                return GetPropertyValue(GetPropertyValue(src, temp[0]), temp[1]);
            }
            else
            {
                var prop = src.GetType().GetProperty(propName);
                return prop != null ? prop.GetValue(src, null) : null;
            }
        }
        /// <summary>
        /// The lazy match makes "{{A}}-{{B}}" give two tokens rather than one spanning both.
        /// </summary>
        static string inCurlyBracketsPattern = @"(\{\{.*?\}\})";
        /// <summary>
        /// Each token becomes the string value of the named property of cert, and a null, blank or
        /// non-string value removes the token. For the format "{{ShortCode}} cert.pdf" with
        /// ShortCode "AB", the result is "AB cert.pdf". A blank format, or one that reduces to
        /// whitespace, falls back to ShortCode-CertNo.pdf.
        /// </summary>
        public static string GetFilename(TCertificateData cert,string filenameFormat, bool replaceSpacesWithUnderscore = false)
        {
            string name = string.Empty;
            
            if (!string.IsNullOrWhiteSpace(filenameFormat))
            {
                name = filenameFormat;
                Regex rx = new Regex(inCurlyBracketsPattern);
                foreach (Match m in rx.Matches(filenameFormat))
                {
                    string propertyname = m.Value.Substring(2, m.Value.Length - 4); //strip out curly brackets and get property name
                    string value = GetPropertyValue(cert, propertyname) as string;
                    if(value != null&& !(string.IsNullOrWhiteSpace(value)))
                    {
                        // Replace swaps every copy of the token at once, so a token repeated in
                        // the format is done on its first match and later matches change nothing.
                        name = name.Replace(m.Value, value);
                    }
                    else
                    {
                        name = name.Replace(m.Value, "");
                    }
                    
                }
            }
            if(string.IsNullOrWhiteSpace(name))
            {
                name = cert.ShortCode + "-" + cert.CertNo + ".pdf";
            }
            if (replaceSpacesWithUnderscore)
            {
                name = name.Replace(" ", "_");
            }
            return name;
        }
        public static Byte[] GeneratePDFFile(int certID)
        {
            return null;
        }
        /// <summary>
        /// Returns the generated PDF path. It returns an empty string when the record is missing,
        /// its saved map can't be read or no file was produced, and a fixed error sentence when the
        /// schema template is not found, so callers must tell a path from that text. An outputFile
        /// with an extension is the full target path. One without is treated as a folder and gets a
        /// name from the SaveAsFilenameFormat setting. An empty one sends output to a new
        /// GUID-named folder under the temp path.
        /// </summary>
        public static string GeneratePDFFile(int certID, string outputFile ,PrintEngineOutputGenerationEvent generationEvents = null, bool replaceSpacesWithUnderscore = false)
        {
            string finalGenFilename = "";
            string pdfExtention = ".pdf";
            string filenameFormat = Garrora.Settings.Certification.Common.SaveAsFilenameFormat;
            if (TBase.RecordExists(TCertificateData.DatabaseTableName, certID))
            {
                TCertificateData cert = new TCertificateData(certID);

                TVerifiedTemplate con = TVerifiedTemplate.GetTemplate(cert.SchemaGUID, true);
                if (con != null)
                {
                    // The layout comes from the template saved under the record's schema GUID, and
                    // the record's own JSON supplies the values put back into it.
                    Certificate reconstructedCert = Certificate.LoadFromJSON(con.SchemaDataString);
                    CertificateCore.PropertyMap savedMap = CertificateCore.PropertyMap.DeserializePropertyMap(cert.CertificateJson);

                    if (savedMap != null)
                    {
                        Certificate.PopulateMap(reconstructedCert, savedMap);
                        string outputFilepath = outputFile;
                        OutputReport rep = null;
                        if (String.IsNullOrWhiteSpace(outputFile))
                        {
                            string programData = System.IO.Path.GetTempPath();
                            string path = "\\Cert Software Output";
                            string subpath = "\\" + Guid.NewGuid().ToString();
                            if (!System.IO.Directory.Exists(programData + path))
                                System.IO.Directory.CreateDirectory(programData + path);
                            if (!System.IO.Directory.Exists(programData + path + subpath))
                                System.IO.Directory.CreateDirectory(programData + path + subpath);

                            string filename = GetFilename(cert, filenameFormat, replaceSpacesWithUnderscore);
                            outputFilepath = Path.Combine(Path.Combine(new string[] { programData + path + subpath }), filename);
                        }
                        else
                        {
                            string fileExt = Path.GetExtension(outputFile);
                            if (!string.IsNullOrEmpty(fileExt))
                            {
                                outputFilepath = outputFile;
                            }
                            else
                            {
                                string filename = GetFilename(cert, filenameFormat, replaceSpacesWithUnderscore);
                                // Folder and generated name are joined with a backslash; a
                                // generated name without .pdf gets it added further down.
                                outputFilepath = outputFilepath + @"\" + filename;
                            }
                        }

                        rep = null;
                        CertificatePrintMode mode = null;

                        // Complete records use the stamped mode and others the draft mode. If the
                        // template defines no such mode, Find returns null and Output keeps the
                        // configured template.
                        if (cert.Complete)
                            mode = reconstructedCert.Configuration.PrintModes.Find(o => { return o.PrintMode == CertificatePrintMode.ePrintMode.Stamped; });
                        else
                            mode = reconstructedCert.Configuration.PrintModes.Find(o => { return o.PrintMode == CertificatePrintMode.ePrintMode.Draft; });

                        // Only a name built in a caller-given folder is checked for clashes: a full
                        // file name comes from a save dialog that has already asked about
                        // overwriting, and temp output already sits in a unique folder.
                        if (!String.IsNullOrEmpty(outputFile) && String.IsNullOrEmpty(Path.GetExtension(outputFile)))
                        {
                            bool existing = true;
                            int increment = 0;
                            string incrementSuffix = "";
                            // The .pdf ending is taken off so the counter goes before the
                            // extension, and it is added back for each File.Exists test.
                            if (outputFilepath.ToLower().EndsWith(pdfExtention))
                            {
                                outputFilepath = outputFilepath.Substring(0, outputFilepath.Length - pdfExtention.Length);
                            }

                            while (existing)
                            {
                                if (File.Exists(outputFilepath + pdfExtention))
                                {
                                    if (increment > 0)
                                    {
                                        // The start index works out to Length minus the suffix
                                        // length, so the old suffix is stripped before the next is
                                        // added. With AB-12.pdf and AB-12 (1).pdf present, the
                                        // path goes AB-12, then AB-12 (1), then AB-12 (2), which
                                        // is free.
                                        outputFilepath = outputFilepath.Remove(outputFilepath.Length - 1 - incrementSuffix.Length + 1, incrementSuffix.Length);
                                    }
                                    increment++;
                                    incrementSuffix = " (" + increment + ")";
                                    outputFilepath = outputFilepath + incrementSuffix;
                                }
                                else
                                {
                                    existing = false;
                                }
                            }

                        }

                        string outFilenameAll = outputFilepath;

                        // A case-insensitive .pdf ending is kept, and any other path gets .pdf
                        // appended, so "report.txt" becomes "report.txt.pdf".
                        if (!outputFilepath.ToLower().EndsWith(".pdf"))
                        {
                            outFilenameAll = outputFilepath + pdfExtention;
                        }


                        rep = App.ApplicationContainer.OutputService.Output(reconstructedCert, cert, eOutputMode.PDF, outFilenameAll, mode, generationEvents);
                        // A name is returned only if that file exists on disk; otherwise the
                        // result stays empty.
                        if (File.Exists(rep.GeneratedPDFFilename))
                        {
                            finalGenFilename = rep.GeneratedPDFFilename;
                        }


                    }
                }
                else
                {
                    return "Error cannot find the schema template";
                }
            }
            return finalGenFilename;
        }

        #endregion
    }
}
