/*
 * Marks a property, at most once per property, as a spell-check field. It records whether the text
 * is plain or HTML and whether it is a notes field, and these default to plain and false.
 */
using System;

namespace Garrora.SpellChecker
{
    [System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false)]  
    public class SpellcheckAttribute : Attribute
    { 
        /// <summary>
        /// The explicit values 0 and 1 keep the stored numbers fixed even if the members are
        /// reordered.
        /// </summary>
        public enum eTextFieldType
        {
            Plain=0,
            HTML=1
        }

        public eTextFieldType TextType
        {
            get;set;
        }

        public Boolean IsNote
        {
            get;set;
        }


        public SpellcheckAttribute(eTextFieldType FieldType = eTextFieldType.Plain, Boolean IsNotesField = false)
        {
            TextType = FieldType;
            IsNote = IsNotesField;
        }
    }   
}
