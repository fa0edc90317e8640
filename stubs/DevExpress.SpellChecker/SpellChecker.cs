// Stand-in for the DevExpress spell checker (DevExpress.XtraSpellChecker): the vendor library
// can't be had here. Only the members GarroraSpellChecker calls. Words are checked against the
// Hunspell (OpenOffice) dictionary and the custom word list it is given, through the served
// WeCantSpell.Hunspell package. There is no spelling dialog: each misspelt word raises
// SpellingFormShowing and AfterCheckWord, and is left as it was (the dialog's Ignore).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.Utils;
using WeCantSpell.Hunspell;

namespace DevExpress.XtraSpellChecker
{
    public enum SpellCheckMode { OnDemand, AsYouType }

    public enum SpellCheckOperation { None, Change, ChangeAll, Ignore, IgnoreAll, AddToDictionary, Delete, Cancel, Recheck, Undo }

    public class FormShowingEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void FormShowingEventHandler(object sender, FormShowingEventArgs e);

    public class SpellingFormShowingEventArgs : FormShowingEventArgs
    {
        public SpellingFormShowingEventArgs(string word, List<string> suggestions)
        {
            Word = word;
            Suggestions = suggestions;
        }

        public string Word { get; private set; }
        public List<string> Suggestions { get; private set; }
    }

    public delegate void SpellingFormShowingEventHandler(object sender, SpellingFormShowingEventArgs e);

    public class BeforeCheckWordEventArgs : EventArgs
    {
        public BeforeCheckWordEventArgs(string word)
        {
            Word = word;
        }

        public string Word { get; private set; }
        public bool Cancel { get; set; }
    }

    public delegate void BeforeCheckWordEventHandler(object sender, BeforeCheckWordEventArgs e);

    public class AfterCheckWordEventArgs : EventArgs
    {
        public AfterCheckWordEventArgs(string originalWord, string word, SpellCheckOperation operation)
        {
            OriginalWord = originalWord;
            Word = word;
            Operation = operation;
        }

        public string OriginalWord { get; private set; }
        public string Word { get; private set; }
        public SpellCheckOperation Operation { get; private set; }
    }

    public delegate void AfterCheckWordEventHandler(object sender, AfterCheckWordEventArgs e);

    public class OptionsSpelling
    {
        public DefaultBoolean IgnoreMixedCaseWords { get; set; } = DefaultBoolean.Default;
        public DefaultBoolean IgnoreRepeatedWords { get; set; } = DefaultBoolean.Default;
        public DefaultBoolean IgnoreUpperCaseWords { get; set; } = DefaultBoolean.Default;
    }

    public class SpellCheckerFormsManager
    {
        /// <summary>The spelling dialog; there is none without a user interface.</summary>
        public Form SpellCheckForm { get; internal set; }
    }

    public abstract class SpellCheckerDictionaryBase
    {
        public CultureInfo Culture { get; set; }
        public string DictionaryPath { get; set; }

        internal abstract bool Contains(string word);
        internal virtual IEnumerable<string> Suggest(string word) => Enumerable.Empty<string>();
    }

    /// <summary>A Hunspell dictionary: the word list (.dic) with its affix rules (.aff, GrammarPath).</summary>
    public class SpellCheckerOpenOfficeDictionary : SpellCheckerDictionaryBase
    {
        private WordList _words;

        public string GrammarPath { get; set; }

        private WordList Words
        {
            get
            {
                if (_words == null && File.Exists(DictionaryPath))
                {
                    _words = File.Exists(GrammarPath)
                        ? WordList.CreateFromFiles(DictionaryPath, GrammarPath)
                        : WordList.CreateFromWords(File.ReadAllLines(DictionaryPath).Skip(1).Select(l => l.Split('/')[0]));
                }
                return _words;
            }
        }

        internal override bool Contains(string word) => Words != null && Words.Check(word);

        internal override IEnumerable<string> Suggest(string word) => Words != null ? Words.Suggest(word) : Enumerable.Empty<string>();
    }

    /// <summary>A plain list of extra words, one a line.</summary>
    public class SpellCheckerCustomDictionary : SpellCheckerDictionaryBase
    {
        private HashSet<string> _words;

        internal override bool Contains(string word)
        {
            if (_words == null)
                _words = new HashSet<string>(File.Exists(DictionaryPath) ? File.ReadAllLines(DictionaryPath).Select(l => l.Trim()).Where(l => l.Length > 0) : new string[0], StringComparer.OrdinalIgnoreCase);
            return _words.Contains(word);
        }
    }

    public class DictionaryCollection : Collection<SpellCheckerDictionaryBase>
    {
        public void AddRange(IEnumerable<SpellCheckerDictionaryBase> dictionaries)
        {
            foreach (SpellCheckerDictionaryBase dictionary in dictionaries)
                Add(dictionary);
        }
    }

    public class Collection<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();

        public void Add(T item) => _items.Add(item);
        public int Count => _items.Count;
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    public class SharedDictionaryStorage
    {
        public DictionaryCollection Dictionaries { get; } = new DictionaryCollection();
    }

    public class SpellChecker : IDisposable
    {
        public event FormShowingEventHandler CheckCompleteFormShowing;
        public event FormShowingEventHandler OptionsFormShowing;
        public event BeforeCheckWordEventHandler BeforeCheckWord;
        public event AfterCheckWordEventHandler AfterCheckWord;
        public event SpellingFormShowingEventHandler SpellingFormShowing;

        /// <summary>
        /// Only a call to Check runs a check in this stub, so AsYouType changes nothing. In
        /// DevExpress, AsYouType marks misspelt words in the editor while the user types.
        /// </summary>
        public SpellCheckMode SpellCheckMode { get; set; }
        public bool UseSharedDictionaries { get; set; }
        public DictionaryCollection Dictionaries { get; } = new DictionaryCollection();
        public OptionsSpelling OptionsSpelling { get; } = new OptionsSpelling();
        public SpellCheckerFormsManager FormsManager { get; } = new SpellCheckerFormsManager();

        /// <summary>The misspelt words the last check found, in order.</summary>
        public List<string> LastErrors { get; } = new List<string>();

        private bool Known(string word)
        {
            // Only this checker's own Dictionaries are consulted. In this stub,
            // UseSharedDictionaries and SharedDictionaryStorage are ignored, unlike DevExpress,
            // which also uses the shared dictionaries when the flag is set.
            return Dictionaries.Any(d => d.Contains(word));
        }

        private bool Skipped(string word)
        {
            if (word.Any(char.IsDigit))
                return true;
            if (OptionsSpelling.IgnoreUpperCaseWords != DefaultBoolean.False && word.Length > 1 && word.All(c => !char.IsLetter(c) || char.IsUpper(c)))
                return true;
            if (OptionsSpelling.IgnoreMixedCaseWords != DefaultBoolean.False && word.Skip(1).Any(char.IsUpper) && word.Any(char.IsLower))
                return true;
            return false;
        }

        /// <summary>Checks the text word by word; the text comes back as it was, as no word is changed without the dialog.</summary>
        public string Check(string text)
        {
            LastErrors.Clear();
            string previous = null;
            foreach (Match m in Regex.Matches(text ?? "", @"[\p{L}\p{N}]+(?:'[\p{L}]+)?"))
            {
                string word = m.Value;
                BeforeCheckWordEventArgs before = new BeforeCheckWordEventArgs(word);
                BeforeCheckWord?.Invoke(this, before);
                bool repeated = OptionsSpelling.IgnoreRepeatedWords == DefaultBoolean.False && string.Equals(word, previous, StringComparison.OrdinalIgnoreCase);
                previous = word;
                if (before.Cancel || (!repeated && (Skipped(word) || Known(word))))
                    continue;
                LastErrors.Add(word);
                SpellingFormShowingEventArgs showing = new SpellingFormShowingEventArgs(word, Dictionaries.SelectMany(d => d.Suggest(word)).Distinct().ToList());
                SpellingFormShowing?.Invoke(this, showing);
                AfterCheckWord?.Invoke(this, new AfterCheckWordEventArgs(word, word, SpellCheckOperation.Ignore));
            }
            CheckCompleteFormShowing?.Invoke(this, new FormShowingEventArgs());
            return text;
        }

        /// <summary>Checks the text of an editor (a rich edit control's document).</summary>
        public void Check(Control editControl)
        {
            // Only the control's Text is read and nothing is written back to the control.
            // DevExpress checks the control itself and can change its text.
            Check(editControl.Text);
        }

        public void Dispose()
        {
        }
    }
}
