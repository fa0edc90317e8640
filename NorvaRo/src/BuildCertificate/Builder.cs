/*
 * Builds the WPF form for a certificate from its described windows and control descriptors. Each
 * certificate window becomes a CertCanvas, and in Pages mode it is also wrapped in a Page inside a
 * ScrollViewer. BuildControl walks sections recursively and hands every other descriptor to
 * BuildSingleControl, which creates a concrete control bound to a property from the property map.
 * AddControlToView then records the control in AllControls and BoundControls and applies the lock
 * state. Those lists later serve lookups, tick-box groups, linked tables and typed combo boxes,
 * map rebinding and refreshes. Spell-check state, the shared text-box context menu and the custom
 * dictionary Uri are static, so a new Builder resets them and Dispose unhooks them.
 */
using NorvaRo.Helpers;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.Controls;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Core.Exceptions;
using Garrora.CertificateBuilder.Core.Renderers;
using NorvaRo.Controls;
using Garrora.Data;
using NorvaRo.HelperWindow.Lookup;
using NorvaRo.SystemWindows;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.SpellChecker;
using CertificateCore = Garrora.CertificateBuilder.Core.CertificateCore;
using Data = Garrora.Data;

namespace NorvaRo.BuildCertificate
{
    /// <summary>
    /// Build with the four-argument constructor and then BuildCertificate or BuildCertificateWindow
    /// before using the other members. AllControls and BoundControls are created only by those
    /// build methods, and most lookups, event handlers and Dispose read them.
    /// </summary>
    public class Builder : IDisposable
    {
        #region 'TAGS'
        /// <summary>
        /// Tag value that marks the disabled header item at the top of a typed dropdown's action
        /// menu. ActionMenu_Opened searches for this tag so it can rewrite that item's header with
        /// the current item count.
        /// </summary>
        private const string MENUTITLE = "MENUTITLE";
        #endregion
        /// <summary>
        /// Static, so every Builder in the process shares the same instance through the SpellCheck
        /// property.
        /// </summary>
        internal static SpellChecker checker;

        /// <summary>
        /// A single menu instance shared by every spell-checked text box. GetContextMenu creates it
        /// lazily with untagged Cut, Copy and Paste items. Spelling items are added with Tag "S" on
        /// each opening, so they can be stripped again before the next one.
        /// </summary>
        private static System.Windows.Controls.ContextMenu ctxMenu;
        /// <summary>
        /// Certificate definition whose CertificateWindow, AuxiliaryWindows, Types and schema drive
        /// the build. It also supplies the fallback map when the constructor is given none.
        /// </summary>
        public Certificate Cert;

        internal static CultureInfo cf;
        /// <summary>
        /// Values that built controls bind to. GetProperty searches it and appends schema
        /// properties that are missing, so the map can grow during a build.
        /// </summary>
        public CertificateCore.PropertyMap map;
        private CertificateConfig certificateConfig;
        /// <summary>
        /// Cached by GetIconForColour after the configuration's BaseColour is first parsed. It is
        /// reused for the icon foreground of every typed-dropdown button.
        /// </summary>
        private SolidColorBrush sbForeground;
        /// <summary>
        /// May be null. Signature instances then store ForeignID 0, and removing a header row
        /// writes no history entry.
        /// </summary>
        private int? CertID;

        /// <summary>
        /// Stays null until a text box is bound while the custom dictionary file exists. After that
        /// it is reused for every later text box until the process ends.
        /// </summary>
        private static Uri SPELLCHECK_CUSTOM_URI = null;
        /// <summary>
        /// Queue of text boxes waiting for spell checking. The build methods bind all of them at
        /// the end, and Dispose unhooks and clears them. Because the list is static, constructing
        /// any Builder empties it.
        /// </summary>
        private static List<CertTextBoxControl> SpellCheckTextBoxes = new List<CertTextBoxControl>();
        /// <summary>
        /// Records that the dictionary file lookup has run at least once since the last Builder was
        /// constructed.
        /// </summary>
        private static bool SpellcheckLexiconFileSetup = false;

        /// <summary>
        /// Canvases are appended by every build and never cleared at the start of one. Building
        /// twice therefore leaves the first build's canvases in the list ahead of the new ones.
        /// </summary>
        private List<CertCanvas> CertPageCanvases = new List<CertCanvas>();
        /// <summary>
        /// Filled only in Pages mode, in window order and in step with PageDefinitions.
        /// </summary>
        private List<Page> Pages = new List<Page>();
        /// <summary>
        /// Keyed by the property name of each table's TableValues. Several CertTables that show the
        /// same list are grouped under one key, so they can refresh together and follow one
        /// another's selected row.
        /// </summary>
        private Dictionary<string, List<CertTable>> RegisteredTables = new Dictionary<string, List<CertTable>>();
        /// <summary>
        /// Actions that run after all windows are built. AddPostBuildEvent keeps at most one entry
        /// per property name and method, and the list is not cleared between builds.
        /// </summary>
        private List<PostBuildActionContainer> PostBuildEvents = new List<PostBuildActionContainer>();
        private List<DelegateManager> DManager = new List<DelegateManager>();
        public delegate void OnItemSelectedHandler(LookupResult Results);

        public delegate void OnMouseOverLockedControlHandler(System.Windows.FrameworkElement control, LockPackage lockPackage);

        public delegate void OnPageOneReadyHandler(CertCanvas canvas);

        public delegate void RequestAdderWindowHandler(TypeAdderDefinition definition, Builder builder, CertificateCore.GarroraProperty rootProperty, string mappingValues);

        public delegate void RequestLookupWindowHandler(LookupProcess process, ControlLookupInfo cInfo, OnItemSelectedHandler selectedItemHandler, CertificateCore.PropertyMap pMap);


        /// <summary>
        /// Raised once per build with the first canvas finished, before any later window is built.
        /// </summary>
        public event OnPageOneReadyHandler OnPageOneReady;
        /// <summary>
        /// Every table, lookup, library and signature action request ends up here through
        /// Table_OnActionRequested. The handler can hand a result back through the ref argument.
        /// </summary>
        public event LibraryItemCreator.OnRequestApplicationFormHandler OnRequestApplicationForm;
        public event RequestLookupWindowHandler OnRequestLookupWindow;
        public event OnMouseOverLockedControlHandler OnMouseOverLockedControl;
        public event RequestAdderWindowHandler OnRequestAdderWindow;
        /// <summary>
        /// Created empty by the full constructor and filled only when the build mode is Pages. Only
        /// sections that have a title are listed.
        /// </summary>
        public List<PageDefinition> PageDefinitions { get; set; }

        public string ConfigGUID { get; private set; }
        #region props
        /// <summary>
        /// Holds every control that went through AddControlToView, except master multi-state
        /// buttons, plus each typed combo box. Each build method replaces the list with a new one.
        /// </summary>
        private List<Object> AllControls { get; set; }
        /// <summary>
        /// Holds every built control that implements IHasBinding, including master multi-state
        /// buttons. UpdateControls relocks these controls and FindControls searches them.
        /// </summary>
        private List<IHasBinding> BoundControls { get; set; }
        private bool IsLocked { get; set; }
        #endregion

        /// <summary>
        /// Must be set with SetBuildingCertificateData before row linkers are managed or queued
        /// signatures are loaded. Those paths read its ID, Queued flag and OriginatorDBGUID without
        /// a null check.
        /// </summary>
        private Data.TCertificateData BuildingCertData { get; set; }

        public void SetBuildingCertificateData(TCertificateData data)
        {
            this.BuildingCertData = data;
        }

        /// <summary>
        /// Exact, case-sensitive match on PropertyName, returning an empty list when nothing
        /// matches. It needs a prior build, since BoundControls exists only after one.
        /// </summary>
        public List<IHasBinding> FindControls(string propertyName)
        {
            return BoundControls.FindAll((IHasBinding o) =>
            {
                return o.PropertyName == propertyName;
            });
        }

        public SpellChecker SpellCheck { get => checker; private set => checker = value; }

        /// <summary>
        /// Only queues the box. The actual spell-check setup happens in BindSpellcheck at the end
        /// of the build that created the box.
        /// </summary>
        public static void SetupSpellingForTextBox(CertTextBoxControl textBox)
        {
            SpellCheckTextBoxes.Add(textBox);
        }

        #region adder window

        /// <summary>
        /// Passes this Builder along, so the handler can call back into it. When nothing is
        /// subscribed the call does nothing.
        /// </summary>
        public void RaiseReqestAdderWindow(TypeAdderDefinition definition, CertificateCore.GarroraProperty rootProperty, string mappingProperties)
        {
            OnRequestAdderWindow?.Invoke(definition, this, rootProperty, mappingProperties);
        }


        #endregion

        #region Private Methods
        /// <summary>
        /// Runs once at the end of each build over every queued text box, including boxes queued by
        /// earlier builds that were not cleared since.
        /// </summary>
        private static void BindSpellcheck()
        {
            foreach (CertTextBoxControl textBox in SpellCheckTextBoxes)
            {
                BindSpecllcheckSingle(textBox);
            }
        }

        /// <summary>
        /// Enables WPF spell checking with British English rules and attaches the shared menu. It
        /// also subscribes the handler that rebuilds the menu's spelling items whenever the menu is
        /// about to open.
        /// </summary>
        public static void BindSpecllcheckSingle(System.Windows.Controls.TextBox textBox)
        {
            textBox.SpellCheck.IsEnabled = true;
            textBox.Language = System.Windows.Markup.XmlLanguage.GetLanguage("en-GB");
            textBox.ContextMenu = GetContextMenu();
            textBox.ContextMenuOpening += txtBox_ContextMenuOpening;
            // The dictionary file is first looked up the first time this runs after a Builder is
            // constructed. Once its Uri is known, every text box bound later gets it added to its
            // own CustomDictionaries.
            if (!SpellcheckLexiconFileSetup || SPELLCHECK_CUSTOM_URI != null)
            {
                string lexicon = GetSpellcheckCustomDictionaryFilename();
                if (System.IO.File.Exists(lexicon))
                {
                    if (SPELLCHECK_CUSTOM_URI == null)
                    {
                        SPELLCHECK_CUSTOM_URI = new System.Uri(lexicon);
                    }
                    if (!textBox.SpellCheck.CustomDictionaries.Contains(SPELLCHECK_CUSTOM_URI))
                    {
                        textBox.SpellCheck.CustomDictionaries.Add(SPELLCHECK_CUSTOM_URI);
                    }
                }
                // The flag is set even when the file is absent. In that case SPELLCHECK_CUSTOM_URI
                // stays null, so the condition above is false for every later box and the file is
                // not checked again until a new Builder resets the flag.
                SpellcheckLexiconFileSetup = true;
            }
        }

        /// <summary>
        /// Lazily creates the shared menu on first use. The default items carry no Tag, so
        /// ClearSpellCheckMenuItems never removes them.
        /// </summary>
        private static System.Windows.Controls.ContextMenu GetContextMenu()
        {
            if (ctxMenu == null)
            {
                ctxMenu = new System.Windows.Controls.ContextMenu();
                // set up default items
                System.Windows.Controls.MenuItem cut = new System.Windows.Controls.MenuItem { Header = "Cut" };
                cut.Command = System.Windows.Input.ApplicationCommands.Cut;
                ctxMenu.Items.Add(cut);
                System.Windows.Controls.MenuItem copy = new System.Windows.Controls.MenuItem { Header = "Copy" };
                copy.Command = System.Windows.Input.ApplicationCommands.Copy;
                ctxMenu.Items.Add(copy);
                System.Windows.Controls.MenuItem paste = new System.Windows.Controls.MenuItem { Header = "Paste" };
                paste.Command = System.Windows.Input.ApplicationCommands.Paste;
                ctxMenu.Items.Add(paste);
            }
            return ctxMenu;
        }

        /// <summary>
        /// Builds the spelling part of the menu fresh on every opening. Because every item is
        /// inserted at index 0, the final order is reversed: suggestions last-to-first, a
        /// separator, "Add to dictionary", "Ignore All", a separator, then Cut, Copy and Paste. For
        /// suggestions [a, b] the menu starts b, a.
        /// </summary>
        private static void txtBox_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            CertTextBoxControl textBox = sender as CertTextBoxControl;
            System.Windows.Controls.ContextMenu ctxMenu = GetContextMenu();
            ClearSpellCheckMenuItems(ctxMenu);
            // If we found an error, insert new menu item(s) at the top of the context menu.
            int i = textBox.CaretIndex;
            System.Windows.Controls.SpellingError error = textBox.GetSpellingError(i);
            if (error != null)
            {
                ctxMenu.Items.Insert(0, new System.Windows.Controls.Separator() { Tag = "S" });
                System.Windows.Controls.MenuItem ignoreAll = GetMenu("Ignore All", System.Windows.Documents.EditingCommands.IgnoreSpellingError, textBox);
                ignoreAll.Tag = "S";
                ctxMenu.Items.Insert(0, ignoreAll);
                // The misspelt word is cut from the text by the error's start and length. It
                // becomes the CommandParameter of "Add to dictionary", which AddDict_Click reads.
                string text = textBox.Text.Substring(textBox.GetSpellingErrorStart(i), textBox.GetSpellingErrorLength(i));
                // This item also carries IgnoreSpellingError. One click therefore ignores the word
                // in this box and, through the Click handler, appends it to the shared dictionary
                // file.
                System.Windows.Controls.MenuItem addAll = GetMenu("Add to dictionary", System.Windows.Documents.EditingCommands.IgnoreSpellingError, textBox);
                addAll.Tag = "S";
                addAll.Click += AddDict_Click;
                addAll.CommandParameter = text;
                addAll.CommandTarget = textBox;
                ctxMenu.Items.Insert(0, addAll);
                // Tracks whether a separator has been added above the suggestions yet. When the
                // speller offers no suggestions, that separator is not added at all.
                bool first = false;
                foreach (string suggestion in error.Suggestions)
                {
                    if (!first)
                    {
                        ctxMenu.Items.Insert(0, new System.Windows.Controls.Separator() { Tag = "S" });
                        first = true;
                    }
                    System.Windows.Controls.MenuItem item = GetMenu(suggestion, System.Windows.Documents.EditingCommands.CorrectSpellingError, textBox);
                    item.Tag = "S";
                    ctxMenu.Items.Insert(0, item);
                }
            }
            textBox.ContextMenu = ctxMenu;
        }

        private static string GetSpellcheckCustomDictionaryFilename()
        {
            // The path is a single machine-wide file under CommonApplicationData\Garrora
            // Software\AdditionalData, shared by every user of the machine.
            return System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Garrora Software", "AdditionalData"), "custom_dictionary.dic");
        }

        /// <summary>
        /// Add a word to the shared dicoitnary, for spellchecking.  The new word will be appended to the contents of the 
        /// custom dictionary text file, i.e. [...{wordscombined}, {newword}]
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public static bool AddWordToSystemDictionary(string word)
        {
            string sharedFileName = GetSpellcheckCustomDictionaryFilename();
            if (System.IO.File.Exists(sharedFileName))
            {
                try
                {
                    // The comparison is exact and case-sensitive against whole lines. "Word" and
                    // "word" therefore both get stored.
                    List<string> lines = new List<string>(System.IO.File.ReadAllLines(sharedFileName));
                    if (!lines.Contains(word))
                    {
                        lines.Add(word);
                        System.IO.File.WriteAllLines(sharedFileName, lines);
                    }
                }
                catch (Exception)
                {
                    System.Windows.Forms.MessageBox.Show("Could not write word to system dictionary", "Spellcheck", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return false;
                }
            }
            else
            {
                try
                {
                    // When no file exists, a new one is created holding just the word.
                    // ReadAllLines later reads it back as a single line.
                    System.IO.File.WriteAllText(sharedFileName, word);
                }
                catch (Exception)
                {
                    System.Windows.Forms.MessageBox.Show("Could not write word to system dictionary, unable to create dictionary file.", "Spellcheck", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The return value is not checked, because AddWordToSystemDictionary already shows its own
        /// error box on failure.
        /// </summary>
        public static void AddDict_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem item = sender as System.Windows.Controls.MenuItem;
            if (item.CommandParameter != null)
            {
                AddWordToSystemDictionary(item.CommandParameter.ToString());
            }
        }

        /// <summary>
        /// The header is also the CommandParameter. For suggestion items this means
        /// CorrectSpellingError receives the suggested text as the replacement.
        /// </summary>
        private static System.Windows.Controls.MenuItem GetMenu(string header, System.Windows.Input.ICommand command, System.Windows.Controls.Primitives.TextBoxBase target)
        {
            return new System.Windows.Controls.MenuItem
            {
                Header = header,
                Command = command,
                CommandParameter = header,
                CommandTarget = target
            };
        }

        /// <summary>
        /// Walks backwards so that removing an item does not shift the indices still to be visited.
        /// Any MenuItem or Separator whose Tag is non-null is removed, and untagged items stay.
        /// </summary>
        private static void ClearSpellCheckMenuItems(System.Windows.Controls.ContextMenu menu)
        {
            for (int i = menu.Items.Count - 1; i >= 0; i--)
            {
                System.Windows.Controls.MenuItem menuItem = menu.Items[i] as System.Windows.Controls.MenuItem;
                if (menuItem != null)
                {
                    if (menuItem is System.Windows.Controls.MenuItem && menuItem.Tag != null)
                    {
                        menu.Items.RemoveAt(i);
                    }
                }
                else
                {
                    System.Windows.Controls.Separator menuSep = menu.Items[i] as System.Windows.Controls.Separator;
                    if (menuSep != null && menuSep is System.Windows.Controls.Separator && menuSep.Tag != null)
                    {
                        menu.Items.Remove(menuSep);
                    }
                }
            }
        }


        #endregion

        #region Constructor
        /// <summary>
        /// Resets the static spell-check queue and the dictionary-lookup flag. Because these are
        /// static, this also affects any other Builder still alive.
        /// </summary>
        public Builder()
        {
            SpellcheckLexiconFileSetup = false;
            SpellCheckTextBoxes.Clear();
        }

        /// <summary>
        /// Expects a completed build and the full constructor, since it dereferences
        /// PageDefinitions, AllControls, BoundControls and map directly. Controls in AllControls
        /// that implement IDisposable are disposed, then the map is disposed and dropped.
        /// </summary>
        public void Dispose()
        {
            foreach (CertTextBoxControl textBox in SpellCheckTextBoxes)
            {
                // The handler is removed from each queued box. The static queue would otherwise
                // keep these boxes reachable after the form is gone.
                textBox.ContextMenuOpening -= txtBox_ContextMenuOpening;
            }
            SpellCheckTextBoxes.Clear();

            CertPageCanvases.Clear();
            PageDefinitions.Clear();

            Pages.Clear();
            RegisteredTables.Clear();


            foreach (var o in AllControls)
            {
                if (o is IDisposable)
                {
                    ((IDisposable)o).Dispose();
                }
            }
            AllControls.Clear();

            BoundControls.Clear();

            map.Dispose();
            map = null;

            certificateConfig = null;

            BuildingCertData = null;

            PostBuildEvents.Clear();

            Cert = null;
        }

        /// <summary>
        /// Pairs a delegate with the UI element it belongs to.
        /// </summary>
        private class DelegateManager
        {
            public Delegate Delegate { get; set; }

            public System.Windows.UIElement Element { get; set; }
        }


        /// <summary>
        /// Chains to the parameterless constructor, so the static spell-check state is reset first.
        /// When _map is null, the certificate's own Map is used. isLocked sets the lock state
        /// applied as controls are added.
        /// </summary>
        public Builder(Certificate c, string configGUID, CertificateCore.PropertyMap _map, bool isLocked, int? CertID) : this()
        {
            this.CertID = CertID;
            IsLocked = isLocked;
            ConfigGUID = configGUID;
            certificateConfig = c.Configuration;
            PageDefinitions = new List<PageDefinition>();
            map = _map;
            Cert = c;
            if (map == null)
            {
                map = Cert.Map;
            }
        }
#endregion


        #region public
        /// <summary>
        /// Builds only the first auxiliary window whose ID matches, as a vertical StackPanel, and
        /// returns null when none matches. It uses BuildControl, so AllControls and BoundControls
        /// must already exist from a prior build.
        /// </summary>
        public StackPanel getViewWindow(string viewName)
        {
            foreach (GarroraWindow window in this.Cert.AuxiliaryWindows)
            {
                if (window.ID == viewName)
                {
                    StackPanel p = new StackPanel();
                    p.Orientation = System.Windows.Controls.Orientation.Vertical;
                    foreach (var c in window.Controls)
                    {
                        BuildControl(c, p);
                    }
                    return p;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the live list rather than a copy, so later builds and Dispose change what the
        /// caller holds.
        /// </summary>
        public List<Page> GetAsPages()
        {
            return this.Pages;
        }

        /// <summary>
        /// Returns the live canvas list, which grows with every build and is cleared by Dispose.
        /// </summary>
        public List<CertCanvas> GetAsCanvas()
        {
            return this.CertPageCanvases;
        }
        /// <summary>
        /// Canvas mode builds only the canvases. Pages mode also wraps each canvas in a Page and
        /// records a PageDefinition for it.
        /// </summary>
        public enum eBuildMode
        {
            Pages,
            Canvas
        }

        /// <summary>
        /// Same steps as BuildCertificate, restricted to certificate windows whose ID equals
        /// windowName. If several match, each is built; if none match, the control lists are still
        /// reset and the post-build actions still run.
        /// </summary>
        public void BuildCertificateWindow(eBuildMode buildMode, string windowName)
        {
            AllControls = new List<Object>();
            BoundControls = new List<IHasBinding>();

            bool isPageOne = true;


            foreach (GarroraWindow window in this.Cert.CertificateWindow)
            {

                if (window.ID == windowName)
                {
                    CertCanvas canvas = new CertCanvas();
                    // Canvas size comes from the window's Preview device-mode size.
                    System.Drawing.Size sz = window.GetWindowSize(Garrora.CertificateBuilder.Core.Renderers.RenderOptions.eDeviceMode.Preview);
                    canvas.Width = sz.Width;
                    canvas.Height = sz.Height;

                    foreach (var c in window.Controls)
                    {
                        BuildControl(c, canvas);
                    }
                    CertPageCanvases.Add(canvas);
                    if (isPageOne)
                    {
                        OnPageOneReady?.Invoke(canvas);
                        isPageOne = false;
                    }

                    if (buildMode == eBuildMode.Pages)
                    {
                        Page p = new Page();
                        System.Windows.Controls.ScrollViewer viewer = new System.Windows.Controls.ScrollViewer();
                        viewer.Content = canvas;
                        p.Content = viewer;
                        PageDefinition pd = new PageDefinition();
                        pd.Page = p;
                        pd.Title = window.Title;
                        foreach (var s in window.FindAll<Section>())
                        {
                            if (!string.IsNullOrEmpty(s.Title))
                            {
                                PageSection ps = new PageSection();
                                ps.Title = s.Title;
                                ps.Section = s;
                                pd.Sections.Add(ps);
                            }
                        }

                        Pages.Add(p);
                        PageDefinitions.Add(pd);
                    }
                }
            }

            // Runs after every matching window is built, so queued combo actions act on fully
            // built forms. Because PostBuildEvents is not cleared, actions queued in earlier
            // builds run again here.
            foreach (var pe in PostBuildEvents)
            {
                pe.Action.Invoke();
            }
            // Binds spell checking only now, once all text boxes for this build have been queued.
            BindSpellcheck();
        }

        /// <summary>
        /// Builds every certificate window in order. The first finished canvas is announced through
        /// OnPageOneReady, and post-build actions and spell-check binding follow the last window.
        /// </summary>
        public void BuildCertificate(eBuildMode buildMode)
        {
            AllControls = new List<Object>();
            BoundControls = new List<IHasBinding>();

            bool isPageOne = true;

            foreach (GarroraWindow window in this.Cert.CertificateWindow)
            {
                CertCanvas canvas = new CertCanvas();
                // Canvas size comes from the window's Preview device-mode size, as in
                // BuildCertificateWindow.
                System.Drawing.Size sz = window.GetWindowSize(Garrora.CertificateBuilder.Core.Renderers.RenderOptions.eDeviceMode.Preview);
                canvas.Width = sz.Width;
                canvas.Height = sz.Height;

                foreach (var c in window.Controls)
                {
                    BuildControl(c, canvas);
                }
                CertPageCanvases.Add(canvas);
                if (isPageOne)
                {
                    OnPageOneReady?.Invoke(canvas);
                    isPageOne = false;
                }

                if (buildMode == eBuildMode.Pages)
                {
                    Page p = new Page();
                    System.Windows.Controls.ScrollViewer viewer = new System.Windows.Controls.ScrollViewer();
                    viewer.Content = canvas;
                    p.Content = viewer;
                    PageDefinition pd = new PageDefinition();
                    pd.Page = p;
                    pd.Title = window.Title;
                    foreach (var s in window.FindAll<Section>())
                    {
                        if (!string.IsNullOrEmpty(s.Title))
                        {
                            PageSection ps = new PageSection();
                            ps.Title = s.Title;
                            ps.Section = s;
                            pd.Sections.Add(ps);
                        }
                    }

                    Pages.Add(p);
                    PageDefinitions.Add(pd);
                }
            }


            foreach (var pe in PostBuildEvents)
            {
                pe.Action.Invoke();
            }
            BindSpellcheck();
        }
        private void Sv_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            System.Console.WriteLine("scroll");
        }

        /// <summary>
        /// Parses the configuration's BaseColour once with BrushConverter and casts the result to a
        /// SolidColorBrush. It needs certificateConfig to be set, which the full constructor does
        /// from the certificate's Configuration.
        /// </summary>
        private SolidColorBrush GetIconForColour()
        {
            if (sbForeground == null)
            {
                sbForeground = (SolidColorBrush)new BrushConverter().ConvertFrom(certificateConfig.BaseColour);
            }
            return sbForeground;
        }

        /// <summary>
        /// Chooses the control by the descriptor's runtime type, testing in the order shown. It
        /// returns null for unknown types and for radio buttons without a property name;
        /// BuildControl then adds nothing. The parent panel is used only by tables.
        /// </summary>
        public System.Windows.UIElement BuildSingleControl(BaseControl c, System.Windows.Controls.Panel parent)
        {
            if (c is LabelControl)
            {
                LabelControl lc = c as LabelControl;
                if (lc != null)
                {
                    // When ForeColourRef names an entry in ColourValues, that RGB is used with
                    // alpha forced to 255. A reference that names no entry leaves the label's
                    // default foreground. No reference, or no configuration, gives opaque black.
                    CertLabel label = new CertLabel(c.Binding.PropertyName, GetProperty(c.Binding.PropertyName), c as LabelControl);
                    if (!string.IsNullOrWhiteSpace(lc.ForeColourRef) && certificateConfig != null)
                    {
                        ColourValues cond_stmtColour = certificateConfig.ColourValues.Find((ColourValues o) =>
                        {
                            return o.Name == lc.ForeColourRef;
                        });
                        if (cond_stmtColour != null)
                        {
                            label.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, cond_stmtColour.Colour.R, cond_stmtColour.Colour.G, cond_stmtColour.Colour.B));
                        }
                    }
                    else
                    {
                        label.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 0));
                    }

                    return label;
                }
            }
            else if (c is TextBoxControl)
            {
                // DataType strings are compared exactly, so "DATETIME", "TIME" and the numeric
                // names must match in case. Anything else becomes a plain text box.
                if (c.Binding.DataType == "DATETIME")
                {
                    TextBoxControl tc = (TextBoxControl)c;
                    return new CertMultiDatePicker(GetProperty(c.Binding.PropertyName), tc, c.Binding.PropertyName, Cert);
                }
                else if (c.Binding.DataType == "TIME")
                {
                    return CertTimePicker.BuildDatePicker((TextBoxControl)c, GetProperty(c.Binding.PropertyName));
                }
                else if (c.Binding.DataType == "INTEGER" || c.Binding.DataType == "DECIMAL" || c.Binding.DataType == "FLOAT")
                {
                    return CertNumericUpDown.BuildNumericUpDown((TextBoxControl)c, GetProperty(c.Binding.PropertyName));
                }
                else
                {
                    CertTextBoxControl txtBox = CertTextBoxControl.BuildTextBox((TextBoxControl)c, GetProperty(c.Binding.PropertyName));
                    TextBoxControl tb = txtBox.ControlDescriptor as TextBoxControl;
                    // Only editable text boxes are queued for spell checking. Read-only ones get
                    // no spelling menu.
                    if (tb != null && tb.IsEditable)
                    {
                        Builder.SetupSpellingForTextBox(txtBox);
                    }
                    return txtBox;
                }
            }
            else if (c is GarroraTickBox)
            {
                GarroraProperty tickProperty = GetProperty(c.Binding.PropertyName);
                CertTickBox ctb = CertTickBox.BuildTickBox((GarroraTickBox)c, tickProperty, c.Binding.PropertyName);
                // The group handler is attached only when the tick box has a Group, so ungrouped
                // boxes never clear other boxes.
                if (!string.IsNullOrWhiteSpace(((GarroraTickBox)c).Group))
                {
                    ctb.OnGroupValueChange += Ctb_OnGroupValueChange;
                }
                return ctb;
            }
            else if (c is GarroraRadioButton)
            {
                // The radio button works out its property name from the certificate. When the name
                // is blank, no control is built.
                string wptName = ((GarroraRadioButton)c).GetPropertyname(Cert);
                if (!string.IsNullOrWhiteSpace(wptName))
                {
                    return CertRadioButton.BuildTickBox((GarroraRadioButton)c, GetProperty(wptName));
                }
            }
            else if (c is GarroraButton)
            {
                return CertButton.BuildButton((GarroraButton)c);
            }
            else if (c is MultiStateButton)
            {
                GarroraProperty p = GetProperty(c.Binding.PropertyName);
                return new CertMultiStateButton(c.Binding.PropertyName, p, c as MultiStateButton, Cert, this);
            }
            else if (c is PredefiedDropdownControl)
            {
                return CertComboBox.BuildComboBox((PredefiedDropdownControl)c, GetProperty(c.Binding.PropertyName), Cert);
            }
            else if (c is DBLookupControl)
            {
                GarroraProperty p = GetProperty(c.Binding.PropertyName);
                // When the mapped property exists but is not a DB property, it is replaced in the
                // map at the same position. The replacement is a property created with the
                // binding's DBObjectType and given the old value, so the lookup receives a
                // GarroraDBProperty. A null property is passed on unchanged.
                if (p != null && !(p is CertificateCore.GarroraDBProperty))
                {
                    GarroraProperty temp = GarroraProperty.Create(c.Binding.PropertyName, c.Binding.DataType, c.Binding.DBObjectType);
                    temp.setValue(p.getValue(), true);
                    ReplaceProperty(p, temp);
                    p = temp;
                }
                if ((c as DBLookupControl).AllowLookup)
                {
                    CertDBDropdownLookup lookup = new CertDBDropdownLookup((DBLookupControl)c, p as CertificateCore.GarroraDBProperty, map, c.Binding.PropertyName, Cert);
                    lookup.OnActionRequested += Lookup_OnActionRequested;
                    // Inside the declaring class, OnRequestLookupWindow is the event's current
                    // delegate value. Only handlers subscribed at build time are forwarded to this
                    // control; later subscribers are not.
                    lookup.OnRequestLookup += OnRequestLookupWindow;
                    return lookup;
                }
                else
                {
                    CertDBLookup txtLookup = new CertDBLookup((DBLookupControl)c, p as CertificateCore.GarroraDBProperty, map, c.Binding.PropertyName, Cert);
                    txtLookup.OnActionRequested += Lookup_OnActionRequested;
                    txtLookup.OnRequestLookup += OnRequestLookupWindow;
                    return txtLookup;
                }
            }
            else if (c is TableControl)
            {
                GarroraProperty bindingProperty = GetProperty(c.Binding.PropertyName);
                PropertyMap columnMap = new PropertyMap();
                TableControl tableDescriptor = (TableControl)c;
                // For a LIST binding, the columns are every property of the named list type, and
                // there are none if the type is not found. Otherwise the descriptor's visible
                // columns are used.
                if (c.Binding.DataType != null && c.Binding.DataType == "LIST")
                {
                    CertificateType tableListType = GetTableListType(c.Binding.ListType);
                    if (tableListType != null)
                    {
                        foreach (CertificateProperty col in tableListType.TypeProperties)
                        {
                            columnMap.PropertiesValues.Add(CreateProperty(col));
                        }
                    }
                }
                else
                {
                    foreach (TableColumn col in tableDescriptor.VisibleColumns)
                    {
                        columnMap.PropertiesValues.Add(CreateProperty(col));
                    }
                }

                CertTable vw = new CertTable(parent, bindingProperty, columnMap, Cert, tableDescriptor, this);
                vw.OnRowAdded += Table_OnRowAdded;
                vw.OnActionRequested += Table_OnActionRequested;
                vw.OnRequestLookup += OnRequestLookupWindow;
                vw.OnPingRegisteredTables += Table_OnPingRegisteredTables;
                vw.OnRowChanged += Table_OnRowChanged;
                vw.OnGetSummaryControl += Table_OnGetSummaryControl;
                vw.OnManageLinker += Table_OnManageLinker;
                // The lock state is passed in when the view is built. The table is then registered
                // under its list's property name so that related tables can reach it.
                vw.BuildView((TableControl)c, IsLocked);
                RegisterTable(vw);
                return vw;
            }
            else if (c is ImageViewControl)
            {
                return new CertImage(c as ImageViewControl);
            }
            else if (c is SignatureControl)
            {
                SignatureControl d = (SignatureControl)c;
                GarroraProperty p = GetProperty(d.Binding.PropertyName);
                // LoadSignatureImage is passed as the loader, so the control can fetch its image
                // through this Builder's database logic.
                CertSignature sig = new CertSignature(d, p as CertificateCore.GarroraDBProperty, Cert, LoadSignatureImage);
                sig.OnSignatureSelectionRequest += Sig_OnSignatureSelectionRequest;
                return sig;
            }
            else if (c is TypedDropdownControl)
            {
                // Returns a horizontal StackPanel positioned at the descriptor's render location.
                // It holds the combo box followed by its action buttons, rather than the combo
                // itself.
                TypedDropdownControl typDd = c as TypedDropdownControl;
                System.Windows.Controls.StackPanel stk = new System.Windows.Controls.StackPanel();
                stk.Orientation = System.Windows.Controls.Orientation.Horizontal;
                GarroraProperty p = GetProperty(c.Binding.PropertyName);
                CertTypedComboBox combo = new CertTypedComboBox(typDd, p, Cert);
                combo.OnGarroraSelectionChanged += TypedCombo_OnGarroraSelectionChanged;
                // Queues either the creation of a default first row or the selection of the first
                // item. AddPostBuildEvent compares only property name and method, so a second
                // combo bound to the same property with the same choice gets no queued action of
                // its own.
                if (combo.FirstItemNeedsCreating)
                {
                    AddPostBuildEvent(p.PropertyName, new System.Action(combo.BuildDefaultFirstRow));
                }
                else
                {
                    AddPostBuildEvent(p.PropertyName, new System.Action(combo.SelectFirstItem));
                }
                System.Windows.Controls.Canvas.SetLeft(stk, typDd.RenderLocationX);
                System.Windows.Controls.Canvas.SetTop(stk, typDd.RenderLocationY);
                stk.Children.Add(combo);
                ActionButtonContainer actions = new ActionButtonContainer(p);

                if (typDd != null)
                {
                    if (typDd.AllowAdd)
                    {
                        // Shows the text when AddButtonText is set, otherwise an icon. The Tag
                        // carries the descriptor and combo box to the click handler, and the
                        // button starts disabled when the form is locked.
                        DefaultCertificateButton add = new DefaultCertificateButton() { Height = 25, Width = 25, IconForeground = GetIconForColour() };
                        if (string.IsNullOrWhiteSpace(typDd.AddButtonText))
                        {
                            add.Icon = ControlHelper.TryFindIcon("AddIcon");
                        }
                        else
                        {
                            add.Content = typDd.AddButtonText;
                        }

                        add.Tag = new DescriptorControlWrapper(typDd, combo);
                        add.Click += BtnAddItemToTypedDropDown_Click;
                        add.IsEnabled = !IsLocked;
                        actions.AddAction(add);
                    }
                    if (typDd.AllowDelete)
                    {
                        // Built like the add button, using DeleteButtonText or the remove icon,
                        // and disabled when the form is locked.
                        DefaultCertificateButton remove = new DefaultCertificateButton() { Height = 25, Width = 25, IconForeground = GetIconForColour() };
                        if (string.IsNullOrWhiteSpace(typDd.DeleteButtonText))
                        { 
                            remove.Icon = ControlHelper.TryFindIcon("RemoveIcon");
                        }
                        else
                        {
                            remove.Content = typDd.DeleteButtonText;
                        }
                        remove.Tag = new DescriptorControlWrapper(typDd, combo);
                        remove.Click += BtnDeleteItemToTypedDropDown_Click;
                        remove.IsEnabled = !IsLocked;
                        actions.AddAction(remove);
                    }

                    // Creates the action menu only when actions exist. It opens below a dedicated
                    // button, starts with a disabled MENUTITLE header and a separator, and turns
                    // Seperator actions into plain separators.
                    if (typDd.Actions.Count > 0)
                    {
                        System.Windows.Controls.ContextMenu cctx = new System.Windows.Controls.ContextMenu();
                        cctx.Tag = combo;
                        cctx.ContextMenuOpening += ActionMenu_ContextMenuOpening;
                        cctx.Opened += ActionMenu_Opened;
                        DefaultCertificateButton action = new DefaultCertificateButton() { Height = 25, Width = 25, IconForeground = GetIconForColour() };
                        action.Click += BtnAction_Click;
                        action.Icon = ControlHelper.TryFindIcon("ActionIcon");
                        action.Tag = cctx;
                        action.Measure(System.Windows.Size.Empty);
                        cctx.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                        cctx.PlacementTarget = action;
                        actions.AddAction(action);

                        System.Windows.Controls.MenuItem header = new System.Windows.Controls.MenuItem();
                        header.Tag = MENUTITLE;
                        header.IsEnabled = false;
                        System.Windows.Controls.Separator sep = new System.Windows.Controls.Separator();
                        cctx.Items.Add(header);
                        cctx.Items.Add(sep);

                        foreach (TableAction ta in typDd.Actions)
                        {
                            if (ta.ActionType == TableAction.eActionType.Seperator)
                            {
                                System.Windows.Controls.Separator s1 = new System.Windows.Controls.Separator();
                                cctx.Items.Add(s1);
                                continue;
                            }

                            System.Windows.Controls.MenuItem mi = new System.Windows.Controls.MenuItem();
                            mi.Tag = new ActionDescriptorControlWrapper(typDd, combo, ta);
                            mi.Click += MnuAction_Click;
                            mi.Header = ta.Title;
                            // When locked, actions marked LockOnComplete are disabled and the rest
                            // stay enabled. When unlocked, every action is enabled.
                            mi.IsEnabled = IsLocked ? !ta.LockOnComplete : true;

                            cctx.Items.Add(mi);
                        }
                    }
                }
                combo.SetActionButtons(actions);
                stk.Children.Add(actions);
                // The combo box is registered here directly, because the StackPanel returned to
                // AddControlToView is not an IHasBinding and would not be recorded.
                BoundControls.Add(combo);
                AllControls.Add(combo);
                return stk;
            }

            return null;
        }

        private void BtnReport_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Rewrites the header each time the menu opens. Example: a combo box holding 3 rows shows
        /// "Item Count: 3", and a null ListValues shows 0.
        /// </summary>
        private void ActionMenu_Opened(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.ContextMenu m = sender as System.Windows.Controls.ContextMenu;
            if (m != null)
            {
                CertTypedComboBox combo = m.Tag as CertTypedComboBox;
                if (combo != null)
                {
                    foreach (var ox in m.Items)
                    {
                        System.Windows.Controls.MenuItem mi = ox as System.Windows.Controls.MenuItem;
                        if (mi != null)
                        {
                            if (mi.Tag?.ToString() == MENUTITLE)
                            {
                                mi.Header = $"Item Count: {combo.ListValues?.Count ?? 0}";
                            }
                        }
                    }
                }
            }
        }

        private void ActionMenu_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
        }

        private void Table_OnManageLinker(LookupValue lookup, CertTable.TempValueStorage original, TableRowObjectLinker linker, CertTable.eTableRowLinkerAction action)
        {
            // Linkers join this certificate to row records (ObjectToCertificate). The link is found
            // by the original value and then either created or retargeted to the new lookup value.
            if (action == CertTable.eTableRowLinkerAction.Add)
            {
                // The original and new values must both parse as integers. Otherwise the Add and
                // Remove paths do nothing, and any other action is ignored.
                int origID = -1;
                if (int.TryParse(original.Value.ToString(), out origID))
                {
                    TLinker tlinker = TLinker.GetLinker(TCertificateData.DatabaseTableName, this.BuildingCertData.ID, linker.RowKeyTable, origID, TLinker.eLinkReason.ObjectToCertificate);
                    if (tlinker == null)
                    {
                        //needs creating
                        int linkerTarget = -1;
                        if (int.TryParse(lookup.Value.ToString(), out linkerTarget))
                        {
                            TLinker rl = new TLinker(TCertificateData.DatabaseTableName, this.BuildingCertData.ID, linker.RowKeyTable, linkerTarget, TLinker.eLinkReason.ObjectToCertificate);
                        }
                    }
                    else
                    {
                        //Update
                        int linkerTarget = -1;
                        if (int.TryParse(lookup.Value.ToString(), out linkerTarget))
                        {
                            tlinker.ID2 = linkerTarget;
                            tlinker.Update();
                        }
                    }
                }
            }
            else if (action == CertTable.eTableRowLinkerAction.Remove)
            {
                //remove
                int origID = -1;
                if (int.TryParse(original.Value.ToString(), out origID))
                {
                    TLinker tlinker = TLinker.GetLinker(TCertificateData.DatabaseTableName, this.BuildingCertData.ID, linker.RowKeyTable, origID, TLinker.eLinkReason.ObjectToCertificate);
                    if (tlinker != null)
                    {
                        tlinker.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Renders the watermarked signature to PNG in memory. OnLoad caching makes the bitmap
        /// decode the whole stream during EndInit, so the image stays usable after the using block
        /// disposes the stream. Returns null when there is no data or no watermarked image.
        /// </summary>
        private BitmapImage ImageFromData(Data.TSignature SignatureData)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                if (SignatureData != null)
                {
                    if (SignatureData.SignatureImageWithWaterMark != null)
                    {
                        SignatureData.SignatureImageWithWaterMark.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        ms.Position = 0;
                        BitmapImage JustTheSignature = new BitmapImage();
                        JustTheSignature.BeginInit();
                        JustTheSignature.StreamSource = ms;
                        JustTheSignature.CacheOption = BitmapCacheOption.OnLoad;
                        JustTheSignature.EndInit();
                        return JustTheSignature;
                    }
                    else
                    {
                        Console.WriteLine("missing signture");
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Loads the signature image from temp data
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        private BitmapImage LoadQueuedSignatureData(CertificateCore.GarroraDBProperty property)
        {
            // For queued certificates, both the instance ID and the signature ID are translated
            // through GetIDForPreviouslyAllocatedID, using the certificate's originator GUID,
            // before the records are read.
            TSignatureInstance _data = new TSignatureInstance(TBase.GetIDForPreviouslyAllocatedID(property.GarroraID, TSignatureInstance.DatabaseTableName, this.BuildingCertData.OriginatorDBGUID), TBase.eReadOptions.Archived);
            Data.TSignature si = new Data.TSignature(TBase.GetIDForPreviouslyAllocatedID(_data.SignatureID, Data.TSignature.DatabaseTableName, this.BuildingCertData.OriginatorDBGUID), TBase.eReadOptions.Archived);
            return ImageFromData(si);
        }

        /// <summary>
        /// IDs 0 and -1 are skipped and give null, as do deleted or archived instances and
        /// signatures whose record does not exist. A RecordNotFoundException is swallowed and gives
        /// null; other exceptions reach the caller.
        /// </summary>
        public BitmapImage LoadSignatureImage(CertificateCore.GarroraDBProperty Property)
        {
            if (Property != null)
            {
                if (Property.GarroraID > 0 || Property.GarroraID < -1)
                {
                    if (!TSignatureInstance.RecordIsDeletedAchived(TSignatureInstance.DatabaseTableName, Property.GarroraID))
                    {
                        try
                        {
                            if (this.BuildingCertData != null && this.BuildingCertData.Queued)
                            {
                                return LoadQueuedSignatureData(Property);
                            }
                            else
                            {
                                TSignatureInstance _data = new TSignatureInstance(Property.GarroraID, TBase.eReadOptions.Archived);
                                if (TSignature.RecordExists(Data.TSignature.DatabaseTableName, _data.SignatureID))
                                {
                                    Data.TSignature _sig = new Data.TSignature(_data.SignatureID, TBase.eReadOptions.Archived);
                                    return ImageFromData(_sig);
                                }
                                else
                                {
                                    return null;
                                }
                            }
                        }
                        catch (RecordNotFoundException exc)
                        {
                            //drop out
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first built CertLabel whose LabelID equals the name, or null. Labels are
        /// searched in the order they were added.
        /// </summary>
        private CertLabel Table_OnGetSummaryControl(string controlname)
        {
            CertLabel summaryLabel = null;
            foreach (var control in AllControls)
            {
                CertLabel l = control as CertLabel;
                if (l != null)
                {
                    if (l.LabelID == controlname)
                    {
                        summaryLabel = l;
                        break;
                    }
                }
            }
            return summaryLabel;
        }

        /// <summary>
        /// Copies the selected row's data into every other table registered under the sender's
        /// property name. Passing false leaves how those tables treat the change to CertTable. A
        /// null row changes nothing.
        /// </summary>
        private void Table_OnRowChanged(CertTable sender, CertTableRow selectedRow)
        {
            if (RegisteredTables.ContainsKey(sender.PropertyName))
            {
                foreach (CertTable table in RegisteredTables[sender.PropertyName])
                {
                    if (table != sender)
                    {
                        if (selectedRow != null)
                        {
                            table.SetRow(selectedRow.RowData, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sections are not controls in their own right. Each one becomes a CertCanvas, optionally
        /// wrapped in a Border, and its children are built into that canvas recursively. Every
        /// other descriptor goes through BuildSingleControl and is added only when something was
        /// built.
        /// </summary>
        public void BuildControl(BaseControl c, System.Windows.Controls.Panel parent)
        {
            IAddChild p = parent;
            if (c is Section)
            {
                Section section = c as Section;
                CertCanvas canvas = new CertCanvas(section);
                if (!string.IsNullOrWhiteSpace(section.BackgroundColourRef) && certificateConfig != null)
                {
                    ColourValues cond_stmtbackColour = certificateConfig.ColourValues.Find((ColourValues o) =>
                    {
                        return o.Name == section.BackgroundColourRef;
                    });
                    if (cond_stmtbackColour != null)
                    {
                        // FromRgb gives an opaque colour. A background reference that matches no
                        // entry leaves the canvas background unset.
                        canvas.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(cond_stmtbackColour.Colour.R, cond_stmtbackColour.Colour.G, cond_stmtbackColour.Colour.B));
                    }
                }
                if (!string.IsNullOrWhiteSpace(section.BorderColourRef) && certificateConfig != null)
                {
                    // With a border, the Border takes the section's render location and the canvas
                    // sits at 0,0 inside it. A border reference that matches no entry falls back
                    // to white. BorderWidths needs four entries, read in Thickness order: left,
                    // top, right, bottom.
                    System.Windows.Controls.Border borderContainer = null;
                    ColourValues cond_stmtborderColour = certificateConfig.ColourValues.Find((ColourValues o) =>
                    {
                        return o.Name == section.BorderColourRef;
                    });
                    if (cond_stmtborderColour != null)
                    {
                        borderContainer = new System.Windows.Controls.Border()
                        {
                            BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(cond_stmtborderColour.Colour.R, cond_stmtborderColour.Colour.G, cond_stmtborderColour.Colour.B)),
                            BorderThickness = new System.Windows.Thickness(section.BorderWidths[0], section.BorderWidths[1], section.BorderWidths[2], section.BorderWidths[3])
                        };
                    }
                    else
                    {
                        borderContainer = new System.Windows.Controls.Border()
                        {
                            BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.White),
                            BorderThickness = new System.Windows.Thickness(section.BorderWidths[0], section.BorderWidths[1], section.BorderWidths[2], section.BorderWidths[3])
                        };
                    }
                    System.Windows.Controls.Canvas.SetTop(borderContainer, section.RenderLocationY);
                    System.Windows.Controls.Canvas.SetLeft(borderContainer, section.RenderLocationX);
                    System.Windows.Controls.Canvas.SetTop(canvas, 0);
                    System.Windows.Controls.Canvas.SetLeft(canvas, 0);
                    borderContainer.Child = canvas;
                    AddControlToView(borderContainer, p);
                }
                else
                {
                    AddControlToView(canvas, p);
                }

                foreach (var c2 in c.Controls)
                {
                    // Children are built into the section canvas, not into the Border, so they are
                    // positioned relative to the section.
                    BuildControl(c2, canvas);
                }
            }
            else
            {
                System.Windows.UIElement control = BuildSingleControl(c, parent);
                if (control != null)
                {
                    AddControlToView(control, p);
                }
            }
        }

        private void Lookup_OnRequestLookup(LookupProcess process, ControlLookupInfo cInfo, OnItemSelectedHandler selectedItemHandler, CertificateCore.PropertyMap pMap)
        {
        }

        /// <summary>
        /// Reports success only when the handler left a non-null result. The boolean returned by
        /// the request itself is not used.
        /// </summary>
        private bool Lookup_OnActionRequested(TableAction action, ref object result)
        {
            Table_OnActionRequested(action, ref result);
            if (result != null)
            {
                return true;
            }
            return false;
        }
        private void Table_OnPingRegisteredTables(string TableName, CertTable IgnoreTableID)
        {
            pingRegisteredTables(TableName, IgnoreTableID);
        }

        /// <summary>
        /// A selection type of "SignatureSelection_Clear" only blanks the linked fields. Any other
        /// type is sent as a Library action. When a TSignature comes back, a signature instance
        /// record linking it to this certificate is created, and the control and its fields are
        /// updated.
        /// </summary>
        private void Sig_OnSignatureSelectionRequest(CertSignature sigControl, CertificateCore.GarroraDBProperty property, string selectionType)
        {
            if (selectionType == "SignatureSelection_Clear")
            {
                Func<string, GarroraProperty> getter = null;
                // When the signature binding has a parent property, the linked fields are read
                // from whichever built control binds that name. Otherwise they come from the map,
                // where GetProperty may add them from the schema.
                if (!string.IsNullOrWhiteSpace(sigControl.Signature.Binding.BindingParentProperty))
                {
                    getter = GetPropertyFromControl;
                }
                else
                {
                    getter = GetProperty;
                }
                ClearSignatureFields(sigControl, getter);
                return;
            }
            TableAction action = new TableAction()
            {
                Description = selectionType,
                ActionType = TableAction.eActionType.Library,
                Title = selectionType,
                CallingControl = sigControl
            };
            // Starts as a plain object, so the TSignature check below fails unless the handler
            // replaces the result.
            object stateObject = new object();
            Table_OnActionRequested(action, ref stateObject);
            if (stateObject is Data.TSignature)
            {
                TSignatureInstance _inst = new Data.TSignatureInstance();
                // In database device mode, the instance takes the next server ID and is inserted
                // with identity insert on. It is then reloaded by that ID before its fields are
                // set and saved. Otherwise it is simply added and then updated.
                if (Garrora.Settings.Certification.Common.IsDeviceModeDatabase)
                {
                    _inst.ID = DeviceIDHelper.GetNextServerID();
                    _inst.PreviouslyAllocatedID = _inst.ID;
                    _inst.OriginatorDBGUID = Garrora.Settings.Certification.Device.ClientDBGUID;
                    _inst.Add(true, TBase.eIdentityInsertMode.On);
                    _inst.SetSomethingChanged();
                    _inst = new Data.TSignatureInstance(_inst.ID, TBase.eReadOptions.Archived);
                    _inst.SignatureID = ((Data.TSignature)stateObject).ID;
                    _inst.ForeignTable = Data.TCertificateData.DatabaseTableName;
                    _inst.ForeignID = this.CertID.HasValue ? this.CertID.Value : 0;
                    _inst.Update();
                }
                else
                {
                    _inst.SignatureID = ((Data.TSignature)stateObject).ID;
                    _inst.ForeignTable = Data.TCertificateData.DatabaseTableName;
                    _inst.ForeignID = this.CertID.HasValue ? this.CertID.Value : 0;
                    _inst.Add();
                    _inst.Update();
                }

                sigControl.SetSignatureInstacneID(_inst.ID);
                sigControl.ReloadSingautreImage();
                Func<string, GarroraProperty> getter = null;
                if (!string.IsNullOrWhiteSpace(sigControl.Signature.Binding.BindingParentProperty))
                {
                    getter = GetPropertyFromControl;
                }
                else
                {
                    getter = GetProperty;
                }
                PouplateSignatureFields(sigControl, stateObject as Data.TSignature, getter);
            }
        }

        /// <summary>
        /// Each field is filled only when its name is configured and resolves to a property. The
        /// name is set only when non-empty. The position is set only when the signature belongs to
        /// an existing contact that has a position. The date is set only when currently blank.
        /// </summary>
        private void PouplateSignatureFields(CertSignature sigControl, Data.TSignature o, Func<string, GarroraProperty> propertyGetter)
        {
            if (!string.IsNullOrWhiteSpace(sigControl.Signature.SignatureNameField))
            {
                GarroraProperty nameProperty = propertyGetter.Invoke(sigControl.Signature.SignatureNameField);
                if (nameProperty != null)
                {
                    if (!string.IsNullOrEmpty(o.SignatureName))
                    {
                        nameProperty.setValue(o.SignatureName, false);
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(sigControl.Signature.SignaturePositionField))
            {
                GarroraProperty sigPos = propertyGetter.Invoke(sigControl.Signature.SignaturePositionField);
                if (sigPos != null)
                {
                    if (o != null && o.ForeignTable == TContact.DatabaseTableName)
                    {
                        if (TContact.RecordExists(TContact.DatabaseTableName, o.ForeignID))
                        {
                            TContact c = new TContact(o.ForeignID);
                            if (!string.IsNullOrWhiteSpace(c.Position))
                            {
                                sigPos.setValue(c.Position, false);
                            }
                        }
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(sigControl.Signature.SignatureDateField))
            {
                GarroraProperty sigDate = propertyGetter.Invoke(sigControl.Signature.SignatureDateField);
                if (sigDate != null)
                {
                    if (sigDate.getValue() == null || sigDate.getValue() != null && string.IsNullOrWhiteSpace(sigDate.getValue().ToString()))
                    {
                        // The date is written as a string in the current culture's short date
                        // format, for example "31/01/2024" under en-GB.
                        sigDate.setValue(System.DateTime.Now.ToShortDateString(), false);
                    }
                }
            }
        }

        /// <summary>
        /// Blanks the name, position and date fields by setting each to an empty string, skipping
        /// any field with no configured name or unresolved property.
        /// </summary>
        private void ClearSignatureFields(CertSignature sigControl, Func<string, GarroraProperty> propertyGetter)
        {
            if (!string.IsNullOrWhiteSpace(sigControl.Signature.SignatureNameField))
            {
                GarroraProperty nameProperty = propertyGetter.Invoke(sigControl.Signature.SignatureNameField);
                if (nameProperty != null)
                {
                    nameProperty.setValue("", false);
                }
            }

            if (!string.IsNullOrWhiteSpace(sigControl.Signature.SignaturePositionField))
            {
                GarroraProperty sigPos = propertyGetter.Invoke(sigControl.Signature.SignaturePositionField);
                if (sigPos != null)
                {
                    sigPos.setValue("", false);
                }
            }

            if (!string.IsNullOrWhiteSpace(sigControl.Signature.SignatureDateField))
            {
                GarroraProperty sigDate = propertyGetter.Invoke(sigControl.Signature.SignatureDateField);
                if (sigDate != null)
                {
                    sigDate.setValue("", false);
                }
            }
        }

        /// <summary>
        /// Searches AllControls, so master multi-state buttons are never returned here even though
        /// FindControls can return them. Before any build, the result is an empty list.
        /// </summary>
        internal List<NorvaRo.Controls.IHasBinding> GetControlFromProperty(string proeprtyName)
        {
            List<NorvaRo.Controls.IHasBinding> allControl = new List<NorvaRo.Controls.IHasBinding>();

            if (AllControls != null)
            {
                foreach (object o in AllControls)
                {
                    NorvaRo.Controls.IHasBinding x = o as NorvaRo.Controls.IHasBinding;
                    if (x != null && x.PropertyName == proeprtyName)
                    {
                        allControl.Add(x);
                    }
                }
            }

            return allControl;
        }

        /// <summary>
        /// Returns the binding of the first built control with that property name, or null when
        /// none matches or nothing has been built.
        /// </summary>
        internal GarroraProperty GetPropertyFromControl(string propertyName)
        {
            if (AllControls != null)
            {
                foreach (object o in AllControls)
                {
                    NorvaRo.Controls.IHasBinding x = o as NorvaRo.Controls.IHasBinding;
                    if (x != null && x.PropertyName == propertyName)
                    {
                        return x.GetBinding();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Two actions count as duplicates when they share the property name and MethodInfo,
        /// whatever object each targets. The first one queued wins.
        /// </summary>
        private void AddPostBuildEvent(string Property, System.Action action)
        {
            List<PostBuildActionContainer> existing = PostBuildEvents.FindAll(o => { return o.PropertyName == Property; });
            bool allowAdd = true;
            foreach (PostBuildActionContainer e in existing)
            {
                if (e.Action.Method == action.Method)
                {
                    allowAdd = false;
                    break;
                }
            }

            if (allowAdd)
            {
                PostBuildEvents.Add(new PostBuildActionContainer() { Action = action, PropertyName = Property });
            }
        }

        /// <summary>
        /// Dispatches on the action type stored in the menu item's Tag wrapper. Unrecognised types
        /// fall through to the last branch, which sends the visible list values as a generic
        /// request.
        /// </summary>
        private void MnuAction_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem mi = (System.Windows.Controls.MenuItem)sender;
            if (mi != null)
            {
                object stateValue = new object();
                ActionDescriptorControlWrapper wrapper = mi.Tag as ActionDescriptorControlWrapper;
                if (wrapper != null)
                {
                    if (wrapper.Action.ActionType == TableAction.eActionType.CopyCurrentRow)
                    {
                        wrapper.Control.CopyRow();
                    }
                    else if (wrapper.Action.ActionType == TableAction.eActionType.AddAllVisibleTableItems)
                    {
                        // The whole visible list is handed to the request, and the combo box is
                        // refreshed afterwards whatever the handler returned.
                        wrapper.Action.SourceData = wrapper.Control.ListValues;
                        Table_OnActionRequested(wrapper.Action, ref stateValue);
                        wrapper.Control.RefreshBinding();
                    }
                    else if (wrapper.Action.ActionType == TableAction.eActionType.Library)
                    {
                        // The combo box's library lookup type is sent, and a PropertyMap handed
                        // back is treated as a library item whose rows are added.
                        wrapper.Action.SourceData = wrapper.Control.LibraryLookupType;
                        Table_OnActionRequested(wrapper.Action, ref stateValue);
                        if (stateValue is PropertyMap)
                        {
                            AddFromLibararyItem(wrapper, stateValue as PropertyMap);
                        }
                    }
                    else if (wrapper.Action.ActionType == TableAction.eActionType.UseSelected)
                    {
                        CreateLibraryItem(wrapper, new List<GarroraListRow>() { wrapper.Control.SelectedItem as GarroraListRow });
                    }
                    else if (wrapper.Action.ActionType == TableAction.eActionType.UseAllVisible)
                    {
                        CreateLibraryItem(wrapper, wrapper.Control.ListValues);
                    }
                    else if (wrapper.Action.ActionType == TableAction.eActionType.CertificateLookup)
                    {
                        wrapper.Action.SourceData = map;
                        if (mi.Parent is System.Windows.Controls.ContextMenu)
                        {
                            // Marks the click handled when the item sits directly in a
                            // ContextMenu, which stops the routed event going further up.
                            e.Handled = true;
                        }

                        Table_OnActionRequested(wrapper.Action, ref stateValue);
                        try
                        {
                            // Map events are unhooked while the combo box is rebound to the
                            // property found under its binding name. The finally block hooks them
                            // again even if rebinding throws.
                            map.UnhookEvents();
                            GarroraProperty newProperty = map.FindProperty(wrapper.Descriptor.Binding.PropertyName);
                            if (newProperty != null)
                            {
                                wrapper.Control.SetBinding(newProperty);
                                wrapper.Control.RefreshBinding();
                                wrapper.Control.SelectFirstItem();
                            }
                        }
                        finally
                        {
                            map.HookEvents();
                        }
                    }
                    else if (wrapper.Action.ActionType == TableAction.eActionType.RunReport)
                    {

                        // Builds a report from the combo box's current binding and shows it in a
                        // modal window.
                        NICBoardReport report = new NICBoardReport(wrapper.Control.GetBinding());
                        report.Process();
                        PropertyReportWindow rw = new PropertyReportWindow(report.GetReport());
                        rw.ShowDialog();
                    }
                    else
                    {
                        //assume its a special action
                        wrapper.Action.SourceData = wrapper.Control.ListValues;
                        Table_OnActionRequested(wrapper.Action, ref stateValue);
                        wrapper.Control.RefreshBinding();
                    }
                }
            }
        }

        /// <summary>
        /// Copies the library map into the certificate and verifies the property found under the
        /// combo box's binding name. The retrieved rows are then appended with true only for the
        /// first, so three rows give true, false, false. Nothing is added when the property is
        /// missing or its value is not a row list.
        /// </summary>
        private void AddFromLibararyItem(ActionDescriptorControlWrapper action, PropertyMap libMap)
        {
            string bindingPropertyName = action.Descriptor.Binding.PropertyName;
            libMap.CopyMap(Cert);
            GarroraProperty prop = libMap.FindProperty(bindingPropertyName);
            new CertificateUpgrade(map, Cert, 0).VerifiyItem(prop);

            if (prop != null)
            {
                List<GarroraListRow> retrivedList = prop.getValue() as List<GarroraListRow>;
                if (retrivedList != null)
                {
                    int index = 0;
                    foreach (GarroraListRow row in retrivedList)
                    {
                        action.Control.AddItem(row, index == 0);
                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// The creator is given Table_OnActionRequested, so its own requests reach the
        /// OnRequestApplicationForm handler.
        /// </summary>
        private void CreateLibraryItem(ActionDescriptorControlWrapper action, List<GarroraListRow> ListRows)
        {
            LibraryItemCreator creator = new LibraryItemCreator(Table_OnActionRequested);
            creator.AddLibraryItem(action.Action, ListRows, action.Control.LibraryLookupType, action.Descriptor.Binding.PropertyName);
        }

        /// <summary>
        /// Rebinds every built control to the same-named property in the incoming map; controls
        /// with no match keep their old binding. The field map's list is then refilled with the
        /// incoming property objects. The parameter shadows the field, so events are unhooked on
        /// the incoming map and hooked on the field map.
        /// </summary>
        public void BindMap(PropertyMap map)
        {
            map.UnhookEvents();
            foreach (object o in AllControls)
            {
                if (o is IHasBinding)
                {
                    IHasBinding x = o as IHasBinding;
                    CertificateCore.GarroraProperty p = map.FindProperty(x.PropertyName);
                    if (p != null)
                    {
                        x.SetBinding(p);
                    }
                }
            }
            this.map.PropertiesValues.Clear();
            this.map.PropertiesValues.AddRange(map.PropertiesValues);
            this.map.HookEvents();
        }

        /// <summary>
        /// Tables reload their data through RefreshData. Every other bound control only re-reads
        /// its current binding.
        /// </summary>
        public void RefreshData()
        {
            foreach (object o in this.AllControls)
            {
                if (o is IHasBinding)
                {
                    IHasBinding cro = o as IHasBinding;
                    if (cro is CertTable)
                    {
                        ((CertTable)cro).RefreshData();
                    }
                    else
                    {
                        cro.RefreshBinding();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the action menu stored in the button's Tag. The menu was given this button as its
        /// placement target, so it appears below it.
        /// </summary>
        private void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            DefaultCertificateButton b = (DefaultCertificateButton)sender;
            if (b.Tag is System.Windows.Controls.ContextMenu)
            {
                ((System.Windows.Controls.ContextMenu)b.Tag).IsOpen = true;
            }
        }

        /// <summary>
        /// Returns false when no handler is subscribed, leaving result unchanged.
        /// </summary>
        private bool Table_OnActionRequested(TableAction action, ref object result)
        {
            return OnRequestApplicationForm?.Invoke(action, ref result) ?? false;
        }

        /// <summary>
        /// Only controls whose exact type is CertTickBox take part. Other boxes in the same group
        /// but bound to a different property are unchecked, while boxes sharing the sender's
        /// property name are left as they are. SetOtherGroupValues is cleared for each change and
        /// then set to true, whatever it was before.
        /// </summary>
        private void Ctb_OnGroupValueChange(string groupName, CertTickBox sender)
        {
            if (AllControls != null)
            {
                List<CertTickBox> allSiblingBoxes = AllControls.FindAll(o => { return o.GetType() == typeof(CertTickBox); }).ConvertAll<CertTickBox>(o => { return (CertTickBox)o; }).FindAll(x => x.TickBox.Group == groupName);
                foreach (CertTickBox box in allSiblingBoxes)
                {
                    if (box != sender)
                    {
                        if (box.PropertyName != sender.PropertyName)
                        {
                            box.SetOtherGroupValues = false;
                            box.IsChecked = false;
                            box.SetOtherGroupValues = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tag payload for the add and delete buttons, linking the descriptor to the combo box it
        /// acts on.
        /// </summary>
        private class DescriptorControlWrapper
        {
            public TypedDropdownControl Descriptor { get; private set; }

            public CertTypedComboBox Control { get; private set; }

            public DescriptorControlWrapper(TypedDropdownControl tc, CertTypedComboBox combo)
            {
                this.Descriptor = tc;
                this.Control = combo;
            }
        }
        /// <summary>
        /// Tag payload for an action menu item, carrying the action to run along with its
        /// descriptor and combo box.
        /// </summary>
        private class ActionDescriptorControlWrapper
        {
            public TypedDropdownControl Descriptor { get; private set; }

            public CertTypedComboBox Control { get; private set; }

            public TableAction Action { get; private set; }

            public ActionDescriptorControlWrapper(TypedDropdownControl tc, CertTypedComboBox combo, TableAction action)
            {
                this.Descriptor = tc;
                this.Control = combo;
                this.Action = action;
            }
        }

        /// <summary>
        /// One entry per built page in Pages mode. Its titled sections can be used to jump to parts
        /// of the page.
        /// </summary>
        public class PageDefinition
        {
            public Page Page { get; set; }

            public string Title { get; set; }

            public List<PageSection> Sections { get; set; } = new List<PageSection>();
        }

        public class PageSection
        {
            public Section Section { get; set; }

            public string Title { get; set; }
        }

        /// <summary>
        /// Removes the selected row only after the user answers Yes; No and Cancel do nothing. When
        /// CertID is known, a history entry is written first. The combo box is invalidated whether
        /// or not anything was removed.
        /// </summary>
        private void BtnDeleteItemToTypedDropDown_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button b = sender as System.Windows.Controls.Button;
            if (b != null)
            {
                if (b.Tag is DescriptorControlWrapper)
                {
                    DescriptorControlWrapper wrapper = b.Tag as DescriptorControlWrapper;
                    if (wrapper.Descriptor != null)
                    {
                        GarroraListRow selected = wrapper.Control.getSelected();
                        if (selected != null)
                        {
                            if (System.Windows.MessageBox.Show("Are you sure you want to remove the item " + selected.Display, "Remove", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                            {
                                if (this.CertID.HasValue)
                                {
                                    TCertificateHistory.Write(this.CertID.Value, selected.Display, TCertificateHistory.eCertificateHistoryType.RemoveHeaderRow);
                                }
                                wrapper.Control.RemoveItem(selected);
                                wrapper.Control.RaisePropertyChange();
                            }
                        }
                    }
                    wrapper.Control.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Creates an empty row shaped by the binding's list type and adds it with the true flag.
        /// The combo box is invalidated afterwards.
        /// </summary>
        private void BtnAddItemToTypedDropDown_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button b = sender as System.Windows.Controls.Button;
            if (b != null)
            {
                if (b.Tag is DescriptorControlWrapper)
                {
                    DescriptorControlWrapper wrapper = b.Tag as DescriptorControlWrapper;
                    TypedDropdownControl tc = wrapper.Descriptor;
                    if (tc != null)
                    {
                        CertificateType t = GetTableListType(tc.Binding.ListType);
                        GarroraListRow row = new GarroraListRow();
                        row.BuildRowFromParent(t);
                        wrapper.Control.AddItem(row, true);
                    }
                    wrapper.Control.InvalidateVisual();
                }
            }
        }



        /// <summary>
        /// Bound controls are recorded and given the current lock state. When locked and
        /// unlockable, a hover handler is attached, with an extra leave handler for tables.
        /// Removing before adding keeps a control from being subscribed twice. Master multi-state
        /// buttons still reach the parent but are kept out of AllControls.
        /// </summary>
        private void AddControlToView(System.Windows.UIElement control, IAddChild parent)
        {
            IHasBinding bindingControl = control as IHasBinding;
            if (bindingControl != null)
            {
                BoundControls.Add(bindingControl);
                bindingControl.SetLocked(IsLocked);
                if (IsLocked && bindingControl.IsUnlockable)
                {
                    control.MouseEnter -= Control_MouseEnter;
                    control.MouseEnter += Control_MouseEnter;
                    CertTable tablecontrol = control as CertTable;
                    if (tablecontrol != null)
                    {
                        setupLockingForTable(tablecontrol);
                        control.MouseLeave -= Control_MouseLeave;
                        control.MouseLeave += Control_MouseLeave;
                    }
                }
            }

            bool allowAdd = true;

            CertMultiStateButton cmb = control as CertMultiStateButton;
            if (cmb != null)
            {
                MultiStateButton bt = cmb.ControlDescriptor as MultiStateButton;
                if (bt != null && bt.IsMasterButton)
                {
                    allowAdd = false;
                }
            }
            if (allowAdd)
            {
                AllControls.Add(control);
            }

            parent.AddChild(control);
        }

        /// <summary>
        /// Reapplies the lock state to every bound control, using the same remove-then-add
        /// subscription as AddControlToView. Setting unlocked calls SetLocked(false) but leaves any
        /// hover handlers attached.
        /// </summary>
        public void UpdateControls(bool isLocked)
        {
            IsLocked = isLocked;
            foreach (IHasBinding bc in BoundControls)
            {
                System.Windows.UIElement uiElement = bc as System.Windows.UIElement;
                if (uiElement != null)
                {
                    IHasBinding bindingControl = uiElement as IHasBinding;
                    if (bindingControl != null)
                    {
                        bindingControl.SetLocked(IsLocked);
                        if (IsLocked && bindingControl.IsUnlockable)
                        {
                            uiElement.MouseEnter -= Control_MouseEnter;
                            uiElement.MouseEnter += Control_MouseEnter;
                            CertTable tablecontrol = uiElement as CertTable;
                            if (tablecontrol != null)
                            {
                                setupLockingForTable(tablecontrol);
                                uiElement.MouseLeave -= Control_MouseLeave;
                                uiElement.MouseLeave += Control_MouseLeave;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps OnCertRowLocked so the table can report hovers over individual locked rows.
        /// </summary>
        private void setupLockingForTable(CertTable table)
        {
            table.setLockedMouseEvent(new OnCertRowLockHoverHandler(OnCertRowLocked));
        }

        /// <summary>
        /// A table is locked again as soon as the mouse leaves it.
        /// </summary>
        private void Control_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CertTable table = sender as CertTable;
            if (table != null)
            {
                table.Lock();
            }
        }

        /// <summary>
        /// Forwards a row-level hover to OnMouseOverLockedControl, passing the sender as a
        /// FrameworkElement.
        /// </summary>
        public void OnCertRowLocked(object sender, LockPackage package)
        {
            OnMouseOverLockedControl?.Invoke(sender as System.Windows.FrameworkElement, package);
        }

        public delegate void OnCertRowLockHoverHandler(object sender, LockPackage lockPackage);

        /// <summary>
        /// Entering a table unlocks it for the duration of the hover. The event is raised for every
        /// hovered control with a package marked as not a table, including when the control is a
        /// table.
        /// </summary>
        private void Control_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            LockPackage package = new LockPackage();
            package.IsTable = false;
            CertTable table = sender as CertTable;
            if (table != null)
            {
                table.Unlock();
            }
            OnMouseOverLockedControl?.Invoke(sender as System.Windows.FrameworkElement, package);
        }

        /// <summary>
        /// Every other combo box whose list type equals the source's follows the new selection. The
        /// row's properties are then bound to the matching controls across the form.
        /// </summary>
        private void TypedCombo_OnGarroraSelectionChanged(CertTypedComboBox sender, CertificateCore.GarroraListRow selectedRow, TypedDropdownControl source)
        {
            //find associated
            foreach (CertTypedComboBox cd in AllControls.FindAll(o => { return o.GetType() == typeof(CertTypedComboBox); }).ConvertAll<CertTypedComboBox>(o => { return (CertTypedComboBox)o; }))
            {
                if (cd != sender)
                {
                    if (cd.DropDown.Binding.ListType == source.Binding.ListType)
                    { //are of same type
                        cd.SetSelected(selectedRow);
                    }
                }
            }
            ProcessViewBindings(selectedRow, source.Binding.ListType);
        }

        /// <summary>
        /// Every built bound control whose PropertyName equals a row property is rebound to that
        /// row property object. Example: a row with properties A and B rebinds all controls named A
        /// to the row's A and all named B to its B.
        /// </summary>
        private void ProcessViewBindings(GarroraListRow row, string propertyName)
        {
            List<IHasBinding> bindingControls = AllControls.FindAll(x => x is IHasBinding).ConvertAll<IHasBinding>(x => (IHasBinding)x);
            foreach (CertificateCore.GarroraProperty rowItem in row.RowProperties)
            {
                foreach (IHasBinding binding in bindingControls.FindAll(o => { return o != null && rowItem != null && o.PropertyName == rowItem.PropertyName; }))
                {
                    if (binding != null)
                    {
                        binding.SetBinding(rowItem);
                    }
                }
            }
        }

        /// <summary>
        /// A new row in one table refreshes every table registered under the same name.
        /// </summary>
        private void Table_OnRowAdded(string TableName, CertTable source)
        {
            pingRegisteredTables(TableName, source);
        }

        private CertificateCore.GarroraProperty CreateProperty(CertificateProperty col)
        {
            return CreateProperty(col.PropertyName, col.DataType);
        }

        private CertificateCore.GarroraProperty CreateProperty(TableColumn col)
        {
            return CreateProperty(col.ColumnBinding.PropertyName, col.ColumnBinding.DataType);
        }

        private CertificateCore.GarroraProperty CreateProperty(string propertyName, string dataType)
        {
            // Creates the property with an empty DB object type, which gives a plain column value
            // rather than a DB-backed one.
            return GarroraProperty.Create(propertyName, dataType, "");
        }

        /// <summary>
        /// Refreshes the tables registered under the name. An unregistered name does nothing.
        /// </summary>
        private void pingRegisteredTables(string tableName, CertTable IngoreTable = null)
        {
            if (RegisteredTables.ContainsKey(tableName))
            {
                List<CertTable> tables = RegisteredTables[tableName];
                if (tables.Count > 1)
                {
                    foreach (CertTable tbl in tables)
                    {
                        if (IngoreTable != null)
                        {
                            tbl.RefreshBinding();
                        }
                        else
                        {
                            tbl.RefreshBinding();
                        }
                    }
                }
                else if (tables.Count == 1)
                {
                    tables[0].RefreshBinding();
                }
            }
        }

        /// <summary>
        /// Tables with no TableValues are not registered. The others are grouped by their list's
        /// property name, creating the group on first use.
        /// </summary>
        private void RegisterTable(CertTable table)
        {
            if (table.TableValues == null)
            {
                return;
            }
            string tableName = table.TableValues.PropertyName;
            if (RegisteredTables.ContainsKey(tableName))
            {
                RegisteredTables[tableName].Add(table);
            }
            else
            {
                List<CertTable> tables = new List<CertTable>();
                tables.Add(table);
                RegisteredTables.Add(tableName, tables);
            }
        }

        /// <summary>
        /// Returns the first certificate type whose TypeName matches exactly, or null when the
        /// certificate is unset or no type matches.
        /// </summary>
        private Garrora.CertificateBuilder.Core.CertificateCore.CertificateType GetTableListType(string ListType)
        {
            if (Cert != null)
            {
                foreach (Garrora.CertificateBuilder.Core.CertificateCore.CertificateType type in Cert.Types)
                {
                    if (type.TypeName == ListType)
                    {
                        return type;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches from the end and replaces only the last entry with that name, in the same
        /// position. Example: with entries [A, B, A] and name A, the entry at index 2 is replaced.
        /// When no entry matches, the map is unchanged.
        /// </summary>
        public void ReplaceProperty(Garrora.CertificateBuilder.Core.CertificateCore.GarroraProperty old, Garrora.CertificateBuilder.Core.CertificateCore.GarroraProperty newProperty)
        {
            for (int i = map.PropertiesValues.Count - 1; i >= 0; i--)
            {
                CertificateCore.GarroraProperty mp = map.PropertiesValues[i];
                if (mp.PropertyName == old.PropertyName)
                {
                    map.PropertiesValues.Remove(mp);
                    map.PropertiesValues.Insert(i, newProperty);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns null for an unset map or an empty name, then the first map entry with that exact
        /// name. Failing that, a matching schema property is turned into a new value, appended to
        /// the map and returned, so later calls find it directly. Names absent from both give null.
        /// </summary>
        public GarroraProperty GetProperty(string text)
        {
            if (map == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            if (!string.IsNullOrEmpty(text))
            {
                foreach (GarroraProperty p in map.PropertiesValues)
                {
                    if (p != null)
                    {
                        if (p.PropertyName == text)
                        {
                            return p;
                        }
                    }
                }
            }
            //if we are here, we havnt found it!

            CertificateProperty wsp = Cert.GetAllSchemaProperties(false).Find((CertificateProperty o) =>
            {
                return o.PropertyName == text;
            });
            if (wsp != null)
            {
                GarroraProperty pp = GarroraProperty.Create(text, wsp.DataType, "");
                map.PropertiesValues.Add(pp);
                return pp;
            }


            return null;
        }



        #endregion

    }
}
