/*
 * The base class for per-type spellcheck schemas. Each subclass supplies a privilege, the data
 * type it covers and a setup that registers pointer properties. setup runs from this constructor,
 * before the subclass constructor body. GetItems collects the object's own writable,
 * attribute-tagged properties, then follows each pointer. List values add the tagged properties of
 * each TBase element, and classification containers add the AsText property of free-text links.
 * Items whose display value is blank are dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Garrora.Data;

namespace Garrora.SpellChecker
{
  public abstract class SpellcheckSchema
  {
    public abstract TConst.ePriv RequiredPriv { get; }

    public abstract Type SchemaType { get; }

    private List<SpellcheckItemPointer> _Pointers;

    protected abstract void setup();

    public List<SpellcheckItemPointer> Pointers => _Pointers;

    public SpellcheckSchema()
    {
      _Pointers = new List<SpellcheckItemPointer>();
      setup();
    }

    /// <summary>
    /// The lookup ignores case. A name that SchemaType lacks adds no pointer and raises no error.
    /// </summary>
    protected void AddItemPointer(string name)
    {
      var d = TypeDescriptor.GetProperties(SchemaType);
      var pd = d.Find(name, true);
      if (pd != null)
      {
        Pointers.Add(new SpellcheckItemPointer(name, pd));
      }
    }

    internal class SpellCheckPropertyContainer
    {
      public PropertyDescriptor Property { get; private set; }

      public SpellcheckAttribute Attribute { get; private set; }

      internal SpellCheckPropertyContainer(PropertyDescriptor property, SpellcheckAttribute attribute)
      {
        Property = property;
        Attribute = attribute;
      }
    }

    /// <summary>
    /// By default a property qualifies by carrying SpellcheckAttribute, and T is ignored. With
    /// overrideAttribute, a property qualifies by having type T exactly and its attribute is left
    /// null.
    /// </summary>
    internal List<SpellCheckPropertyContainer> GetCheckableItemsOfType<T>(object component, bool overrideAttribute = false)
    {
      var l = new List<SpellCheckPropertyContainer>();

      var properties = TypeDescriptor.GetProperties(component);
      foreach (PropertyDescriptor p in properties)
      {
        bool containsAttribute = false;
        SpellcheckAttribute spellp = null;

        if (!overrideAttribute)
        {
          foreach (Attribute a in p.Attributes)
          {
            if (a is SpellcheckAttribute)
            {
              containsAttribute = true;
              spellp = a as SpellcheckAttribute;
              break;
            }
          }
        }
        else
        {
          if (p.PropertyType == typeof(T))
          {
            containsAttribute = true;
          }
        }

        if (!p.IsReadOnly && containsAttribute)
        {
          // A property named Notes on anything other than a TNote is kept only when the component
          // implements IHasNotes and is not exactly a TJob. A TNote's Notes is kept as usual.
          if (p.Name == "Notes" && component.GetType() != typeof(TNote))
          {
            if (component is IHasNotes && !(component.GetType() == typeof(TJob)))
            {
              l.Add(new SpellCheckPropertyContainer(p, spellp));
            }
          }
          else
          {
            l.Add(new SpellCheckPropertyContainer(p, spellp));
          }
        }
      }

      return l;
    }

    public List<SpellCheckItem> GetItems(TBase baseObject)
    {
      var ret = new List<SpellCheckItem>();

      var props = GetCheckableItemsOfType<string>(baseObject);

      foreach (var p in props)
      {
        //Handle html
        if (p.Attribute != null && p.Attribute.TextType == SpellcheckAttribute.eTextFieldType.HTML)
        {
          ret.Add(new SpellCheckItem(p.Property, baseObject, true));
        }
        else
        {
          ret.Add(new SpellCheckItem(p.Property, baseObject));
        }
      }

      foreach (var kvp in Pointers)
      {
        var val = kvp.Property.GetValue(baseObject);
        // Lists are detected by type name, so only generic List values are walked. For example, a
        // List of job times has a full name starting "System.Collections.Generic.List`1". Any
        // other value goes to the classification check.
        if (val.GetType().FullName.Contains("System.Collections.Generic.List"))
        {
          foreach (var element in (IEnumerable)val)
          {
            // Elements that are not TBase are skipped.
            if (element is TBase telement)
            {
              //Assuming element has text props
              var valprops = GetCheckableItemsOfType<string>(element);
              foreach (var p in valprops)
              {
                //Handle html
                if (p.Attribute != null && p.Attribute.TextType == SpellcheckAttribute.eTextFieldType.HTML)
                {
                  ret.Add(new SpellCheckItem(p.Property, element as TBase, true));
                }
                else
                {
                  ret.Add(new SpellCheckItem(p.Property, element as TBase));
                }
              }
            }
          }
        }
        else
        {
          if (val is TClassificationContainer)
          {
            var cl = (val as TClassificationContainer).ClassificationsIncludingDefaults;
            foreach (TClassificationLink link in cl)
            {
              // Only free and free-multi classifications whose free type is Text or MemoText hold
              // text worth checking.
              if (link.ParentClassification.ClassificationType == eClassificationType.Free ||
                  link.ParentClassification.ClassificationType == eClassificationType.FreeMulti)
              {
                if (link.ParentClassification.FreeType == eClassificationFreeType.Text ||
                    link.ParentClassification.FreeType == eClassificationFreeType.MemoText)
                {
                  //not html
                  var props1 = GetCheckableItemsOfType<string>(link, true);
                  var s = props1.Find(x => x.Property.Name == "AsText");
                  if (s != null)
                  {
                    ret.Add(new SpellCheckItem(s.Property, link, false));
                  }
                }
              }
            }
          }
        }
      }

      // This drops items with empty or whitespace display values, including those from the
      // pointers, so callers never receive blank fields.
      ret.RemoveAll(o => string.IsNullOrWhiteSpace(o.DisplayValue));

      return ret;
    }
  }
}
