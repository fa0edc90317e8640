/*
 * Provides one shared DevExpress spell checker for the text fields of data objects. The first
 * instance loads the shared schema set, hooks checker events and loads the en-GB dictionaries from
 * the Resources folder beside the executable. Callers call CanCheck or GetSpellCheckItems, which
 * pick CurrentSchema from the object's runtime type. They then pass each item to Check, which
 * sends HTML through a hidden RichEditControl and plain text through the string check. Event
 * handlers count checked, changed and ignored words and suppress the completion form.
 */
using Garrora.Data;
using DevExpress.Utils;
using DevExpress.XtraRichEdit;
using DevExpress.XtraSpellChecker;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Garrora.SpellChecker
{
  public class GarroraSpellChecker : IDisposable
  {
    /// <summary>
    /// These counters add up over the instance's lifetime and are not reset in this code.
    /// </summary>
    private int wordsChecked = 0;

    private int wordsChanged = 0;

    private int wordsIgnored = 0;

    public DevExpress.XtraSpellChecker.SpellChecker DXSpellChecker => _SpellChecker;

    private DevExpress.XtraSpellChecker.SpellChecker _SpellChecker;

    /// <summary>
    /// This is static, so it is shared by every instance and loaded only once.
    /// </summary>
    private static GarroraSpellCheckerSchema SCHEMA;

    private static GarroraSpellChecker _Instance;

    private SpellcheckSchema CurrentSchema { get; set; }

    /// <summary>
    /// The instance is created lazily on the first call, and later calls return the same object.
    /// </summary>
    public static GarroraSpellChecker GetInstance()
    {
      if (_Instance == null)
      {
        _Instance = new GarroraSpellChecker();
      }

      return _Instance;
    }

    /// <summary>
    /// One hidden editor is reused for every HTML check.
    /// </summary>
    private RichEditControl c = new RichEditControl();

    private GarroraSpellChecker()
    {
      if (SCHEMA == null)
      {
        SCHEMA = new GarroraSpellCheckerSchema();
      }

      if (!SCHEMA.HasLoaded)
      {
        SCHEMA.Load();
      }

      _SpellChecker = new DevExpress.XtraSpellChecker.SpellChecker();
      _SpellChecker.CheckCompleteFormShowing += _SpellChecker_CheckCompleteFormShowing;
      _SpellChecker.SpellCheckMode = SpellCheckMode.AsYouType;
      _SpellChecker.BeforeCheckWord += _SpellChecker_BeforeCheckWord;
      _SpellChecker.AfterCheckWord += _SpellChecker_AfterCheckWord;
      _SpellChecker.SpellingFormShowing += _SpellChecker_SpellingFormShowing;

      CreateDictionary();
    }

    private void _SpellChecker_SpellingFormShowing(object sender, SpellingFormShowingEventArgs e)
    {
      if (_SpellChecker.FormsManager.SpellCheckForm != null)
      {
        _SpellChecker.FormsManager.SpellCheckForm.StartPosition = FormStartPosition.CenterScreen;
      }
    }

    /// <summary>
    /// A word counts as checked whatever the operation. Change and Ignore are also tallied
    /// separately.
    /// </summary>
    private void _SpellChecker_AfterCheckWord(object sender, AfterCheckWordEventArgs e)
    {
      wordsChecked++;

      if (e.Operation == SpellCheckOperation.Change)
      {
        wordsChanged++;
      }

      if (e.Operation == SpellCheckOperation.Ignore)
      {
        wordsIgnored++;
      }
    }

    private void _SpellChecker_BeforeCheckWord(object sender, BeforeCheckWordEventArgs e)
    {
    }

    private void _SpellChecker_CheckCompleteFormShowing(object sender, FormShowingEventArgs e)
    {
      // Marking the event handled stops the checker from showing its own check-complete form.
      e.Handled = true;
    }

    private void _SpellChecker_OptionsFormShowing(object sender, FormShowingEventArgs e)
    {
      e.Handled = true;
    }

    /// <summary>
    /// A missing main dictionary only shows a message, and the dictionary is still added without a
    /// path. A missing affix file is skipped silently.
    /// </summary>
    private void CreateDictionary()
    {
      var RESOURCEPATH = string.Join("\\", Application.StartupPath, "Resources");
      var dicpath = Path.Combine(RESOURCEPATH, "en_GB.dic");
      var customdic = Path.Combine(RESOURCEPATH, "Custom_en_GB.dic");
      var dicaff = Path.Combine(RESOURCEPATH, "en_GB.aff");

      var dictionaryStorage = new SharedDictionaryStorage();

      var dictionary = new SpellCheckerOpenOfficeDictionary();

      dictionary.Culture = new CultureInfo("en-GB");

      if (File.Exists(dicpath))
      {
        dictionary.DictionaryPath = dicpath;
      }
      else
      {
        MessageBox.Show("No Dictionary found");
      }

      if (File.Exists(dicaff))
      {
        dictionary.GrammarPath = dicaff;
      }

      var customdictionary = new SpellCheckerCustomDictionary();
      customdictionary.Culture = new CultureInfo("en-GB");

      //Does custom dic exist, if not create it.
      bool canuseit = true;
      // The custom dictionary file is created empty on first run so that words the user adds have
      // somewhere to be saved; if creation fails with an IOException or access is denied, the
      // custom dictionary is
      // added without a path.
      if (!File.Exists(customdic))
      {
        try
        {
          File.Create(customdic).Dispose();
        }
        catch (IOException)
        {
          canuseit = false;
        }
        catch (UnauthorizedAccessException)
        {
          canuseit = false;
        }
      }

      if (canuseit)
      {
        customdictionary.DictionaryPath = customdic;
      }

      // Both dictionaries go into shared storage and are then copied onto the checker.
      dictionaryStorage.Dictionaries.Add(dictionary);
      dictionaryStorage.Dictionaries.Add(customdictionary);

      _SpellChecker.UseSharedDictionaries = true;
      _SpellChecker.Dictionaries.AddRange(dictionaryStorage.Dictionaries);
    }

    /// <summary>
    /// Runs before each query, so CurrentSchema always reflects the last object passed in, or null
    /// if its type has no schema. The three options are set to false so that mixed-case, repeated
    /// and upper-case words are still checked.
    /// </summary>
    private void InitForCheck(TBase checkObject)
    {
      if (SCHEMA.ContainsKey(checkObject.GetType()))
      {
        CurrentSchema = SCHEMA[checkObject.GetType()];
      }
      else
      {
        CurrentSchema = null;
      }

      _SpellChecker.OptionsSpelling.IgnoreMixedCaseWords = DefaultBoolean.False;
      _SpellChecker.OptionsSpelling.IgnoreRepeatedWords = DefaultBoolean.False;
      _SpellChecker.OptionsSpelling.IgnoreUpperCaseWords = DefaultBoolean.False;
    }

    public List<SpellCheckItem> GetSpellCheckItems(TBase checkObject)
    {
      InitForCheck(checkObject);

      if (CurrentSchema != null)
      {
        // Returns null, not an empty list, when the object's type has no schema.
        return CurrentSchema.GetItems(checkObject);
      }

      return null;
    }

    /// <summary>
    /// Returns true only when a schema exists for the type and the current user holds that schema's
    /// privilege.
    /// </summary>
    public bool CanCheck(TBase checkobject)
    {
      InitForCheck(checkobject);

      var type = checkobject.GetType();

      if (CurrentSchema != null && TContext.Current.UserInfo.User.HasPrivilege(CurrentSchema.RequiredPriv))
      {
        return true;
      }

      return false;
    }

    public string Check(string s)
    {
      return _SpellChecker.Check(s);
    }

    /// <summary>
    /// Both branches mark the item as checked and return the corrected text without writing it back
    /// to the item. The HTML branch returns the editor's HTML after the check.
    /// </summary>
    public string Check(SpellCheckItem Item)
    {
      if (Item.IsHTML)
      {
        c.HtmlText = Item.Value;
        _SpellChecker.Check(c);
        Item.Checked = true;
        return c.HtmlText;
      }

      Item.Checked = true;
      return _SpellChecker.Check(Item.Value);
    }

    #region IDisposable Support
    private bool disposedValue = false;

    /// <summary>
    /// The event handlers are unhooked on every call. The checker and the editor are disposed only
    /// on the first call that passes disposing as true.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {

      //Unsubscribe events
      _SpellChecker.CheckCompleteFormShowing -= _SpellChecker_CheckCompleteFormShowing;
      _SpellChecker.BeforeCheckWord -= _SpellChecker_BeforeCheckWord;
      _SpellChecker.AfterCheckWord -= _SpellChecker_AfterCheckWord;
      _SpellChecker.SpellingFormShowing -= _SpellChecker_SpellingFormShowing;

      if (!disposedValue)
      {
        if (disposing)
        {
          _SpellChecker.Dispose();
          if (c != null)
          {
            c.Dispose();
          }
        }

        disposedValue = true;
      }
    }

    // This code added to correctly implement the disposable pattern.
    public void Dispose()
    {
      // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
      Dispose(true);
    }
    #endregion


  }
}
