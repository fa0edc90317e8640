/*
 * Walks every property of a certificate, picks out those whose text has spelling errors, and steps
 * the user through each error with suggestion, change, ignore and add-to-dictionary actions. Start
 * runs a background worker that collects candidates through SpellcheckNodeVisitor and drops those
 * without errors; on completion the panels are shown, and raising OnGetNextSpellCheckItem drives
 * the walk from item to item. Properties displayed by a certificate text box are checked in that
 * box. The rest share one hidden text box: each value is copied into it before checking, and
 * corrections are written back from it to the property. Progress is held as the index of the
 * current item plus a character offset within its text box, and the window closes itself once the
 * list is exhausted.
 */
namespace NorvaRo.Controls.SystemWindows.Spellcheck
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using Garrora.CertificateBuilder.Core.Controls;
    using System.ComponentModel;
    using Garrora.CertificateBuilder.Core.CertificateCore;
    using Garrora.ControlLibrary.Window;
    using Garrora.CertificateBuilder.Core;
    using NorvaRo.BuildCertificate;
    using Garrora.CertificateBuilder.Core.Helpers;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for SpellcheckWindow.xaml
    /// </summary>
    public partial class SpellcheckWindow : GarroraBaseWindow
    {
        /// <summary>
        /// Pairs a property with the text box its text is checked in. SetTextboxText marks items
        /// that use the shared hidden text box, whose text must be reloaded from the property
        /// before every check; SpellCheckCurrentIndex is the offset from which errors still count.
        /// </summary>
        public class SpellCheckerItemContainer 
        {
            public GarroraProperty Property { get; set; }

            internal TextBox Textbox { get; set; }
            internal bool SetTextboxText { get; set; }
            internal int SpellCheckCurrentIndex { get; set; }
            internal Dispatcher Dispatch { get; set; }
            internal bool HasErrors
            {
                get
                {
                    // Runs through the dispatcher because this is read on the background worker as
                    // well as on the UI thread, and a text box may only be touched on its own
                    // thread. An item has errors only when the offset lies inside the text and an
                    // error exists at or after it.
                    return Dispatch.Invoke(() =>
                    {
                        if (SetTextboxText)
                        {
                            Textbox.Text = Property.getValue().ToString();
                        }
                        return (SpellCheckCurrentIndex < Textbox.Text.Length) &&
                        Textbox.GetNextSpellingErrorCharacterIndex(SpellCheckCurrentIndex, LogicalDirection.Forward) > -1;
                    });
                }
            }

            public SpellCheckerItemContainer(Dispatcher dispacther)
            {
                this.Dispatch = dispacther;
            }

            public override string ToString()
            {
                // Reading HasErrors here goes through the dispatcher and may reload the shared
                // text box.
                return $"[{Property.PropertyName}] Has Errors: {HasErrors.ToString()}";
            }
        }

        public delegate void GetNextSpellingError();
        public delegate void SpellCheckFinishedHandler(bool aborted);
        public delegate void FocusTextboxHandler(TextBox tb, SpellCheckerItemContainer container);
        public delegate void SpellcheckStart();

        public event GetNextSpellingError OnGetNextSpellCheckItem;
        public event SpellCheckFinishedHandler OnSpellcheckFinished;
        public event FocusTextboxHandler OnFocusTextbox;
        public event SpellcheckStart OnSpellcheckStart;

        private Certificate Cert { get; set; }
        private Builder CertBuilder { get; set; }
        /// <summary>
        /// The error now on screen, which Change, Ignore and Add to Dictionary act on; null until
        /// the first error is shown.
        /// </summary>
        private SpellingError CurrentError;

        private List<SpellCheckerItemContainer> PropertiesToCheck = new List<SpellCheckerItemContainer>();

        /// <summary>
        /// Position in PropertiesToCheck; reaching Count ends the session.
        /// </summary>
        private int CurrentspellCheckItemIndex = 0;
        private BackgroundWorker bgLoader = new BackgroundWorker();
        private bool StartSpellcheckCalled = false;
        /// <summary>
        /// Character offset where the next error search in the current text box starts; reset to 0
        /// when moving on to another item.
        /// </summary>
        private int TextboxErrorIndex = 0;

        bool abortSpellcheck;
        private TextBox NonTextboxSpellingChecker;

        public SpellcheckWindow(Certificate Cert, Builder CertBuilder)
        {
            this.Cert = Cert;
            this.CertBuilder = CertBuilder;

            // The window handles its own event, so raising OnGetNextSpellCheckItem advances the
            // walk even when nothing outside subscribes.
            OnGetNextSpellCheckItem += SpellcheckWindow_OnGetNextSpellingError;

            this.InitializeComponent();

            bgLoader.DoWork += BgLoader_DoWork;
            bgLoader.RunWorkerCompleted += BgLoader_RunWorkerCompleted;

            if (NonTextboxSpellingChecker == null)
            {
                // One hidden text box, set up through Builder.BindSpecllcheckSingle, is reused for
                // every property that has no certificate text box.
                NonTextboxSpellingChecker = new TextBox();
                Builder.BindSpecllcheckSingle(NonTextboxSpellingChecker);
            }
        }

        public void Start()
        {
            // OnSpellcheckStart fires on the first call only; later calls just run the worker
            // again, and RunWorkerAsync throws if the worker is still busy.
            if (!StartSpellcheckCalled)
            {
                OnSpellcheckStart?.Invoke();
                StartSpellcheckCalled = true;
            }
            bgLoader.RunWorkerAsync();
        }

        private void BgLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread once collection is done: the loading panel gives way to the
            // checking panels and the first item is requested.
            pnlLoader.Visibility = Visibility.Collapsed;
            pnlSpellCheck.Visibility = Visibility.Visible;
            lstSuggestions.Visibility = Visibility.Visible;
            pnlButtons.Visibility = Visibility.Visible;
            OnGetNextSpellCheckItem?.Invoke();
        }

        private void BgLoader_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; the visitor fills PropertiesToCheck for each property
            // reached by the traversal.
            foreach (var prop in Cert.Map.PropertiesValues)
            {
                Cert.Map.TraverseProperties(SpellcheckNodeVisitor, prop, Cert);
            }

            // Filtering here means the counter's total only counts properties that had an error
            // when they were collected.
            PropertiesToCheck.RemoveAll(o => !o.HasErrors);
        }

        #region Spellcheck Events
        private void SpellcheckWindow_OnGetNextSpellingError()
        {
            // An index past the end, which includes an empty list, finishes the session with
            // aborted set to false and closes the window.
            if (CurrentspellCheckItemIndex <= (PropertiesToCheck.Count - 1))
            {
                var currentItem = PropertiesToCheck[CurrentspellCheckItemIndex];
                // Loads the property value into the shared hidden text box, so the errors found
                // there belong to this item.
                if (currentItem.SetTextboxText)
                {
                    currentItem.Textbox.Text = currentItem.Property.getValue().ToString();
                }

                MoveNextItem();
            }
            else
            {
                OnSpellcheckFinished?.Invoke(false);
                this.Close();
            }
        }

        /// <summary>
        /// Every action button ends here, so the current item is checked again after each change.
        /// If errors remain, the next one is shown; if none remain, the index advances and the
        /// event is raised again, which skips clean items recursively. The counter is 1-based:
        /// index 0 of 4 items shows "1 of 4".
        /// </summary>
        private void MoveNextItem()
        {
            var currentItem = PropertiesToCheck[CurrentspellCheckItemIndex];
            tbCounter.Text = $"{CurrentspellCheckItemIndex + 1} of {PropertiesToCheck.Count}";

            if (currentItem.HasErrors)
            {
                MoveNextError(currentItem.Textbox, currentItem);
            }
            else
            {
                CurrentspellCheckItemIndex++;
                TextboxErrorIndex = 0;
                OnGetNextSpellCheckItem?.Invoke();
            }
        }

        /// <summary>
        /// Raises OnFocusTextbox, then searches forward from TextboxErrorIndex and stores the
        /// result, which is -1 when nothing is found. A found error's word is cut from the text by
        /// its start and length and handed to CheckTextbox.
        /// </summary>
        private int MoveNextError(TextBox tb, SpellCheckerItemContainer container)
        {
            OnFocusTextbox?.Invoke(tb, container);
            TextboxErrorIndex = tb.GetNextSpellingErrorCharacterIndex(TextboxErrorIndex, LogicalDirection.Forward);

            if (TextboxErrorIndex > -1)
            {
                var currentError = tb.GetSpellingError(TextboxErrorIndex);

                if (currentError != null)
                {
                    var errorWord = tb.Text.Substring(TextboxErrorIndex,
                       tb.GetSpellingErrorLength(TextboxErrorIndex));

                    CheckTextbox(tb, currentError, errorWord);
                }
            }

            return TextboxErrorIndex;
        }

        /// <summary>
        /// Called for each property during the traversal, on the worker thread. A property with a
        /// certificate control is added only when the control's binding type is "STRING" and the
        /// first builder control of that name is a CertTextBoxControl holding non-blank text. A
        /// property without a control is checked in the hidden text box, unless its value is null,
        /// blank or a list of GarroraListRow rows.
        /// </summary>
        private void SpellcheckNodeVisitor(GarroraProperty property, Certificate cert)
        {
            var control = cert.FindControl<BaseControl>(property.PropertyName);
            if (control != null)
            {
                if (control.Binding.DataType == "STRING")
                {
                    var binders = CertBuilder.FindControls(property.PropertyName);

                    if (binders != null && binders.Count > 0)
                    {
                        var TextboxControl = binders[0] as CertTextBoxControl;

                        if (TextboxControl != null && property.getValue() != null && !string.IsNullOrWhiteSpace(property.getValue().ToString()))
                        {
                            PropertiesToCheck.Add(new SpellCheckerItemContainer(this.Dispatcher)
                            {
                                Property = property,
                                Textbox = TextboxControl
                            });
                        }
                    }
                }
            }
            else
            {
                if (!(property.getValue() is IEnumerable<GarroraListRow>)
                    && property.getValue() != null
                    && !string.IsNullOrWhiteSpace(property.getValue().ToString()))
                {
                    PropertiesToCheck.Add(new SpellCheckerItemContainer(this.Dispatcher)
                    {
                        Property = property,
                        Textbox = this.NonTextboxSpellingChecker,
                        SetTextboxText = true
                    });
                }
            }
        }
        #endregion

        /// <summary>
        /// Shows the word and its suggestions. With no suggestions, the Change To box is filled
        /// with the misspelled word for manual editing; otherwise it is cleared until a suggestion
        /// is picked.
        /// </summary>
        public void CheckTextbox(TextBox tb, SpellingError currentError, string errorWord)
        {
            CurrentError = currentError;
            this.lbMisspelledWord.Text = errorWord;
            this.lstSuggestions.ItemsSource = currentError.Suggestions;

            // Setting tbChangeTo below raises TextChanged whenever the text actually changes, so
            // the Change button's state follows the final text.
            this.EnableDisableControls();
            if (currentError.Suggestions.Count() == 0)
            {
                this.tbChangeTo.Text = errorWord;
            }
            else
            {
                this.tbChangeTo.Text = "";
            }
        }

        private void EnableDisableControls()
        {
            // Change needs a non-blank replacement; the other two buttons act on the error itself.
            this.btnChange.IsEnabled = !string.IsNullOrWhiteSpace(this.tbChangeTo.Text);
            this.btnAddToDictionary.IsEnabled = true;
            this.btnIgnore.IsEnabled = true;
        }

        private void LstSuggestions_Selected(object sender, RoutedEventArgs e)
        {

        }

        private void LstSuggestions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a suggestion copies it into the Change To box, which in turn updates the
            // Change button.
            var selected = this.lstSuggestions.SelectedItem?.ToString();
            this.tbChangeTo.Text = selected;
        }

        private void BtnChange_Click(object sender, RoutedEventArgs e)
        {
            CorrectAndMoveNext(this.tbChangeTo.Text);
        }

        /// <summary>
        /// Correct replaces the error text inside the item's text box. For the shared hidden text
        /// box, the corrected text is then written back with setValue so that later reloads from
        /// the property keep the fix; MoveNextItem then checks the same item again.
        /// </summary>
        private void CorrectAndMoveNext(string correction)
        {
            var currentItem = PropertiesToCheck[CurrentspellCheckItemIndex];
            CurrentError.Correct(correction);

            if (currentItem.SetTextboxText)
            {
                currentItem.Textbox.Text = NonTextboxSpellingChecker.Text;
                currentItem.Property.setValue(NonTextboxSpellingChecker.Text, false);
            }
            MoveNextItem();
        }

        private void BtnIgnore_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentError != null)
            {
                // IgnoreAll makes the checker skip every occurrence of the word, so the check in
                // MoveNextItem moves past it.
                CurrentError.IgnoreAll();
                MoveNextItem();
            }
        }

        private void TbChangeTo_TextChanged(object sender, TextChangedEventArgs e)
        {
            EnableDisableControls();
        }

        private void LstSuggestions_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var selected = this.lstSuggestions.SelectedItem?.ToString();
            CorrectAndMoveNext(selected);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Only reports an abort; the window does not close itself here.
            OnSpellcheckFinished?.Invoke(true);
        }

        private void BtnAddToDictionary_Click(object sender, RoutedEventArgs e)
        {
            // If adding the word fails, nothing changes and the same error stays on screen; on
            // success the word is also ignored in this text box so the walk can continue.
            if (Builder.AddWordToSystemDictionary(this.lbMisspelledWord.Text))
            {
                CurrentError.IgnoreAll();
                MoveNextItem();
            }
        }

        private void BtnIgnoreOnce_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentError != null)
            {
                var currentItem = PropertiesToCheck[CurrentspellCheckItemIndex];

                //We want to mannually push word to the next item
                var currentErrorLocation = currentItem.Textbox.GetSpellingErrorStart(TextboxErrorIndex);
                var errLength = currentItem.Textbox.GetSpellingErrorLength(TextboxErrorIndex);

                // Resumes one character after the end of the word: an error starting at 4 with
                // length 5 gives 10. Both offsets are set because HasErrors checks from
                // SpellCheckCurrentIndex and MoveNextError searches from TextboxErrorIndex. When
                // the new offset is past the end of the text, the item counts as done and the walk
                // advances.
                currentItem.SpellCheckCurrentIndex = currentErrorLocation + errLength + 1;
                TextboxErrorIndex = currentItem.SpellCheckCurrentIndex;

                
                MoveNextItem();
            }
        }
    }
}
