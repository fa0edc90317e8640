/*
 * Keeps a merge field's code text and code object, and derives the display text once in the
 * constructor.
 */
using System;

namespace Garrora.MailMerge
{
    public class TMergeField
    {
        private string _fieldName;
        private string _propertyname;
        private string _displayText;
        private object _code;

        public string FieldName
        {
            get { return _fieldName; }
        }

        public object Code 
        { 
            get { return _code; } 
        }

        public string PropertyName
        {
            get { return _propertyname; }
            set { _propertyname = value; }
        }

        public string DisplayText
        {
            get { return _displayText; }
        }


        public TMergeField(string fieldname, object code)
        {
            _fieldName = fieldname;
            _code = code;
            GetDiaplyName();
        }

        /// <summary>
        /// Takes the text between the 11-character " MERGEFIELD" prefix and the last backslash and
        /// trims it, e.g. " MERGEFIELD  Surname \* MERGEFORMAT" gives "Surname". With two switches
        /// the first one stays in the text, and code with no backslash makes the constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void GetDiaplyName()
        {
            int posnext = _fieldName.LastIndexOf("\\");
            int len = _fieldName.Length;
            _displayText = _fieldName.Substring(TMailMergeBase.MERGE_FIELD_IDENTIFIER.Length,posnext - TMailMergeBase.MERGE_FIELD_IDENTIFIER.Length).Trim();
        }

        public override string ToString()
        {
            return _displayText;
        }

    }
}
