/*
 * Builds a panel of checkboxes for a print package's optional pages and keeps each page's shown or
 * hidden state in step with a preview container and with per-user saved settings. The constructor
 * adds one checked box per non-required page, tagged with its document and page. LoadPrintSettings
 * then loads the user's stored settings for the document's verified template schema, picks or
 * creates the entry for the current print mode, and applies its flags to the boxes. The check and
 * uncheck handlers notify the preview, set the flag keyed by page GUID and write the whole
 * settings list back as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Garrora.Printing;
using Garrora.Printing.Shared.Entities;
using static Garrora.Printing.PrintEngine;
using static Garrora.Printing.PrintPreview.TfrmPrintPreview;
using WelviMex.Views.Print;
using Garrora;
using Garrora.Data;
using Newtonsoft.Json;

namespace WelviMex.Views.Print
{
    /// <summary>
    /// <param name = "PreviewContainer">Preview container notified when page visibility changes</param>
    /// <param name = "OptionalPageTitleGUIDs">Translate page titles to guids</param>
    /// <param name = "printSettingsAux">AuxData containing user print settings</param>
    /// <param name = "certPrintSettings">Absorbed json printSettingsAux.Data</param>
    /// <param name = "currentCertPrintSetting">The active item in certPrintSettings. Reset in LoadPrintSettings</param>
    /// </summary>
    public partial class PrintOption : UserControl
    {
        #region Members
        Garrora.Printing.PrintPreviewContainer PreviewContainer = null;
        //Translate page titles to guids
        Dictionary<string, string> OptionalPageTitleGUIDs = new Dictionary<string, string>();
        TAuxiliaryData printSettingsAux;
        /// <summary>
        /// Holds one entry per print-mode key, across every mode the user has printed with; the
        /// whole list is serialized on each write, so entries for other modes are kept.
        /// </summary>
        List<CertPrintSetting> certPrintSettings;
        CertPrintSetting currentCertPrintSetting;
        #endregion
        #region Constructors

        public PrintOption(PrintPackage package, Garrora.Printing.PrintPreviewContainer ppc)
        {
            // Must run first, since pnlOptions is created by the XAML and is filled below.
            InitializeComponent();
            PreviewContainer = ppc;
            this.DataContext = package;
            foreach (PageEntity page in package.Document.Pages)
            {
                // Required pages get no checkbox, so they can't be hidden from this panel.
                if (page.RequiredmentType != PageEntity.ePageRequirmentType.Required)
                {
                    TextBlock tb = new TextBlock() { Text = page.Title, TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left };
                    CheckBox cb = new CheckBox()
                    {
                        Content = tb,
                        IsChecked = true,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        Tag = new DocumentPageHolder()
                        {
                            Document = package.Document, Page = page
                        }
                    };
                    // Handlers are attached after IsChecked is set in the initializer, so creating
                    // the box raises no event.
                    cb.Unchecked += Cb_Unchecked;
                    cb.Checked += Cb_Checked;
                    this.pnlOptions.Children.Add(cb);
                    // Page titles act as keys, so optional pages with the same title share one
                    // entry, holding the GUID of the last such page. The title is also the only
                    // link from a checkbox back to its page GUID.
                    OptionalPageTitleGUIDs[page.Title] = page.PageGUID;
                }
            }
            // Runs after the loop because it reads OptionalPageTitleGUIDs and the checkboxes
            // already in pnlOptions.
            LoadPrintSettings(package);
        }
        void LoadPrintSettings(PrintPackage package)
        {
            // When the type is blank, no template matches or no mode binder has a mode, both
            // setting fields stay null, so the handlers only notify the preview and nothing is
            // saved.
            if (!string.IsNullOrWhiteSpace(package.Document.Type))
            {
                var verifiedTemplate = TVerifiedTemplate.GetList().FirstOrDefault(o => o.ShortCode == package.Document.Type);
                if (verifiedTemplate != null)
                {
                    printSettingsAux = TAuxiliaryData.GetByUserAndSchema(TAuxiliaryData.eAuxiliaryDataType.CertPrintSetting, TContext.Current.UserInfo.UserID, verifiedTemplate.SchemaGUID);

                    // Only the first ModeBinder is consulted.
                    var modeBinders = package.Binder.GetBinders<Garrora.CertificateBuilder.Core.CertificateCore.ModeBinder>();
                    if (modeBinders.Count > 0 && modeBinders[0].Mode != null)
                    {
                        var mode = modeBinders[0].Mode;
                        var printMode = mode.PrintMode;
                        var cpm_PrintMode = printMode.ToString();
                        if (printSettingsAux != null)
                        {
                            certPrintSettings = JsonConvert.DeserializeObject<List<CertPrintSetting>>(printSettingsAux.Data);
                            // The key joins the print mode's string form and the mode title with
                            // no separator; for example PrintMode "Full" and Title "A4" give
                            // "FullA4".
                            currentCertPrintSetting = certPrintSettings.FirstOrDefault(o => o.PrintModeTitle == (cpm_PrintMode+mode.Title));
                            if (currentCertPrintSetting == null)
                            {
                                // The first time this mode is used, every optional page starts as
                                // checked, and the new entry is saved at once.
                                currentCertPrintSetting = new CertPrintSetting(cpm_PrintMode+mode.Title);
                                foreach (var key in OptionalPageTitleGUIDs)
                                    currentCertPrintSetting.CheckedPages.Add(key.Value, true);
                                certPrintSettings.Add(currentCertPrintSetting);
                                WritePrintSettings();
                            }
                        }
                        else
                        {
                            // With no stored record for this user and schema, a fresh list is
                            // created and saved as a new auxiliary data record.
                            certPrintSettings = new List<CertPrintSetting>();
                            currentCertPrintSetting = new CertPrintSetting(cpm_PrintMode+mode.Title);
                            foreach (var key in OptionalPageTitleGUIDs)
                                currentCertPrintSetting.CheckedPages.Add(key.Value, true);
                            certPrintSettings.Add(currentCertPrintSetting);

                            printSettingsAux = new TAuxiliaryData();
                            printSettingsAux.DataType = TAuxiliaryData.eAuxiliaryDataType.CertPrintSetting;
                            printSettingsAux.Data = JsonConvert.SerializeObject(certPrintSettings);
                            printSettingsAux.SchemaGuid = verifiedTemplate.SchemaGUID;
                            printSettingsAux.Add();
                            printSettingsAux.Update();
                        }
                        foreach (var child in pnlOptions.Children)
                        {
                            CheckBox cb = child as CheckBox;
                            if (cb == null)
                                continue;
                            TextBlock content = cb.Content as TextBlock;
                            if (content == null)
                                continue;
                            // Every checkbox text was added as a key in the constructor, so this
                            // lookup finds its GUID.
                            var tag = OptionalPageTitleGUIDs[content.Text];
                            bool checkd;
                            // Applying a stored false to a box that starts checked raises
                            // Unchecked. That runs Cb_Unchecked, which hides the page in the
                            // preview and writes the same flag back.
                            if (currentCertPrintSetting.CheckedPages.TryGetValue(tag, out checkd))
                                cb.IsChecked = checkd;
                            else
                            {
                                // Pages not yet in the saved entry, such as ones the document
                                // gained since it was last saved, default to checked and are
                                // saved.
                                currentCertPrintSetting.CheckedPages.Add(tag, true);
                                WritePrintSettings();
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Skips the notification when no preview container was passed in; the holder is passed on
        /// as read from the checkbox Tag.
        /// </summary>
        private void FireCheckboxChanged(bool checkd, DocumentPageHolder pageHolder)
        {
            if (PreviewContainer != null)
                PreviewContainer.PageVisiblilityChanged(pageHolder, checkd);
        }
        #endregion
        #region Events

        /// <summary>
        /// Tells the preview to show the page, then records the page as checked under this mode's
        /// entry. Saving is skipped while no setting entry is loaded.
        /// </summary>
        private void Cb_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb != null)
            {
                FireCheckboxChanged(true, cb.Tag as DocumentPageHolder);
                TextBlock content = cb.Content as TextBlock;
                if (content != null && currentCertPrintSetting != null)
                {
                    currentCertPrintSetting.CheckedPages[OptionalPageTitleGUIDs[content.Text]] = true;
                    WritePrintSettings();
                }
            }
        }

        /// <summary>
        /// Mirror of Cb_Checked: hides the page in the preview and stores false for its GUID.
        /// </summary>
        private void Cb_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb != null)
            {
                FireCheckboxChanged(false, cb.Tag as DocumentPageHolder);
                TextBlock content = cb.Content as TextBlock;
                if (content != null && currentCertPrintSetting != null)
                {
                    currentCertPrintSetting.CheckedPages[OptionalPageTitleGUIDs[content.Text]] = false;
                    WritePrintSettings();
                }
            }
        }
        /// <summary>
        /// Rewrites the full JSON list, not just the current entry, then updates the stored record;
        /// does nothing when settings were never loaded.
        /// </summary>
        void WritePrintSettings()
        {
            if (printSettingsAux == null)
                return;
            printSettingsAux.Data = Newtonsoft.Json.JsonConvert.SerializeObject(certPrintSettings);
            printSettingsAux.Update();
        }
        #endregion
    }
    /// <summary>
    /// One saved entry per user and print-mode key, mapping page GUIDs to whether each page is
    /// printed; it is stored as JSON inside the auxiliary data record.
    /// </summary>
    public class CertPrintSetting
    {
        public int UserID { get; set; }
        public string PrintModeTitle { get; set; }
        public Dictionary<string, bool> CheckedPages { get; set; }

        /// <summary>
        /// Parameterless form for JSON deserialization, where the properties are filled from the
        /// stored data.
        /// </summary>
        public CertPrintSetting() { }

        /// <summary>
        /// Stamps the current user and starts with no page flags; callers add a flag for each
        /// optional page.
        /// </summary>
        public CertPrintSetting(string printModeTitle)
        {
            this.UserID = TContext.Current.UserInfo.UserID;
            this.PrintModeTitle = printModeTitle;
            this.CheckedPages = new Dictionary<string, bool>();
        }
    }
}
