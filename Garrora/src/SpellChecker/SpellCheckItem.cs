/*
 * Wraps one property of one data object so a spell checker can read its text and write a
 * correction back. Value reads through the PropertyDescriptor, and writes by locking the object,
 * setting the property and saving. DisplayName, ObjectFriendlyName and DisplayValue supply labels
 * and plain text for display, with classification links presented as user fields.
 */
using Garrora.Data;
using System;
using System.ComponentModel;

namespace Garrora.SpellChecker
{
    public class SpellCheckItem
    {
        private PropertyDescriptor Property { get; set; }
        private TBase Item { get; set; }

        public bool IncludeInSpellCheck { get; set; }
        public bool IsHTML { get; set; }

        public string OldValue { get; set; }

        public Boolean Checked { get; set; }

        /// <summary>
        /// For a classification link the label comes from its parent classification; otherwise the
        /// property's own display name is used.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (Item != null)
                {

                    if (Item is TClassificationLink)
                    {
                        return ((TClassificationLink)Item).ParentClassificationDescription;
                    }
                    return Property.DisplayName;
                }
                return Property.DisplayName;
            }
        }


        public string ObjectFriendlyName
        {
            get
            {
                if (Item != null)
                {
                    if (Item is TClassificationLink)
                    {
                        return "User field";
                    }                    
                    return Item.ToString();
                }
                return "ERROR GETTING VALUE";
            }
        }

        public string DisplayValue
        {
            get
            {
                // HTML is converted to plain text for display only; Value still returns the raw
                // markup.
                if (IsHTML)
                {
                    return Garrora.HTMLParser.TParseFunctions.GetPlainText(Value, Garrora.HTMLParser.TParseFunctions.ePlainTextFormatting.PreserveFormatting);
                }
                else
                {
                    return Value;
                }
            }
        }

        public string Value
        {
            get
            {

              
                // A null property value reads as an empty string.
                object value = Property.GetValue(Item);
                if (value != null)
                {
                    return value.ToString();
                }
                return string.Empty;
            }
            set
            {


                try
                {
                    // OldValue is captured before the lock attempt, so it changes even when the
                    // lock fails and the new value is never applied.
                    OldValue = Value;
                    // The property is written and saved only if Lock(false) returns true;
                    // otherwise the assignment is silently dropped.
                    if(Item.Lock(false))
                    {
                        Property.SetValue(Item, value);
                        Item.Update();
                    }
                    
                }
                catch (Exception ex)
                {
                    // Exceptions during the write are printed to the console and not rethrown.
                    Console.WriteLine(ex.ToString());
                }

            }
        }

        public SpellCheckItem(PropertyDescriptor property, TBase item, bool IsHtml = false)
        {
            Property = property;
            // Items start included in the spell check, while Checked starts false.
            IncludeInSpellCheck = true;
            Item = item;
            IsHTML = IsHtml;
        }
    }
}
