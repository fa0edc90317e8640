/*
 * Holds the shared state for a mail merge: the template path, the TBase records to merge and the
 * merge fields a subclass fills in. The constructor runs LoadMergeableTypes, which uses reflection
 * on the first record to list its simple-typed property names. CreateDatasource writes a header of
 * field property names and one comma-separated row per record to a file, reading each value
 * through GetValueFromMergeField. MergeFields, each with PropertyName set, and GarroraBaseObject
 * must be in place before it runs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Garrora.Data;
using System.IO;

namespace Garrora.MailMerge
{


    public class TMailMergeBase
    {
        /// <summary>
        /// The prefix is 11 characters long, leading space included, and TMergeField and
        /// TMSWordMailMerge cut that many characters off field code text.
        /// </summary>
        public const string MERGE_FIELD_IDENTIFIER = " MERGEFIELD";

        /// <summary>
        /// Missing.Value is passed by ref for optional Word interop arguments left at their
        /// defaults, and oFALSE is false boxed as an object for by-ref arguments.
        /// </summary>
        public static object MissingValue = System.Reflection.Missing.Value;
        public static object oFALSE = false;

        private string _MergeDocument = string.Empty;
        private string _DatasourceFilename = string.Empty;

        private object _dataSourceHeader = null;        
        private object _DataSource = null;

        public object MergeDocument
        {
            get { return  _MergeDocument; }
            // A null value throws NullReferenceException, since ToString is called on it.
            set { _MergeDocument = value.ToString(); }
        }

        public object DatasourceHeader
        {
            get { return _dataSourceHeader; }
        }

        public object DatasourceFilename
        {
            get { return _DatasourceFilename; }
        }

        public object DataSource
        {
            get { return _DataSource; }
        }

        /// <summary>
        /// Only properties whose type is exactly one of these count, so int? or double properties
        /// are not mergeable.
        /// </summary>
        private System.Type[] MergableDataTypes = new Type[] { typeof(string), typeof(int), typeof(float), typeof(decimal), typeof(bool) };

        private List<string> _MergeableFields = new List<string>();
        private List<TBase> _GarroraBaseObject;
        private List<KeyValuePair<string, string>> MappedMergeField = new List<KeyValuePair<string, string>>();

        public List<TBase> GarroraBaseObject
        {
          get{return _GarroraBaseObject;}
          set { _GarroraBaseObject = value; }
        }

        public List<string> MergeableFields
        {
          get { return _MergeableFields; ; }
          set { _MergeableFields = value; }
        }


        public List<KeyValuePair<string,string>> MappedFields
        {        
          get{return MappedMergeField;}
          set { MappedMergeField = value; }
        }

        private List<TMergeField> _MergeFields = new List<TMergeField>();

        public List<TMergeField> MergeFields
        {
            get { return _MergeFields; }
            set { _MergeFields = value; }
        }



        public TMailMergeBase(string documentFilename, List<TBase> garroraObject)
        {
            _MergeDocument = documentFilename;            
            _GarroraBaseObject = garroraObject;
            LoadMergeableTypes();
        }

        /// <summary>
        /// Inspects only the first record's public properties and lists each one whose type matches
        /// exactly; with a null or empty list the earlier names are kept, since Clear runs only
        /// after those checks.
        /// </summary>
        private void LoadMergeableTypes()
        {
          if (_GarroraBaseObject != null)
          {
            if (_GarroraBaseObject.Count > 0)
            {
              PropertyInfo[] infos = _GarroraBaseObject[0].GetType().GetProperties();
              this._MergeableFields.Clear();
              foreach (PropertyInfo pi in infos)
              {
                for (int i = 0; i < MergableDataTypes.Length; i++)
                {
                  if (pi.PropertyType == MergableDataTypes[i])
                  {
                    _MergeableFields.Add(pi.Name);
                  }
                }
              }
            }
          }
        }

        public void Save(string filename)
        {
        }

        public void Load(string filename)
        {
        }

        /// <summary>
        /// With fields Name and Town and one record, the result is "Name, Town\r\nAnn,Leeds\r\n":
        /// names are separated by ", " and values by ",". The header is appended to rather than
        /// reset, so a second call extends the first header. The text goes to a fixed file path and
        /// replaces any file there.
        /// </summary>
        protected void CreateDatasource()
        {
            //HEADER
            string content = string.Empty;
            //loop through the fields and add them as the header record
            for (int i = 0; i < MergeFields.Count; i++)
            {
              if (i != 0)
              {
                _dataSourceHeader = _dataSourceHeader?.ToString() + ", " + MergeFields[i].PropertyName;
              }
              else
              {
                _dataSourceHeader = _dataSourceHeader?.ToString() + MergeFields[i].PropertyName;
              }
            }

            for (int i = 0; i < GarroraBaseObject.Count; i++)
            {
                //insert the merge data into a row - note ordering will need to be in the same field order
                for (int n = 0; n < MergeFields.Count; n++)
                {
                    if (n != 0)
                    {
                      content += "," + GetValueFromMergeField(MergeFields[n].PropertyName, GarroraBaseObject[i]);
                    }
                    else
                    {
                      content += GetValueFromMergeField(MergeFields[n].PropertyName, GarroraBaseObject[i]) ;
                    }
                }
                content += "\r\n"; //datafile output
            }

            _DataSource = _dataSourceHeader + "\r\n" + content;
            _DatasourceFilename = "C:\\data.txt";
            System.IO.File.WriteAllText(_DatasourceFilename, (string)_DataSource); 
        }

        /// <summary>
        /// Follows a dotted path one public property at a time, so "Address.Town" reads Address
        /// from the record and then Town from that value. A null record or a missing property gives
        /// null, a null final value gives "", and anything else gives its ToString.
        /// </summary>
        protected string GetValueFromMergeField(string PropertyName, object baseObject)
        {
            object[] NoIndexParameters = null;

            if (baseObject == null) return null;

            System.Reflection.PropertyInfo pi = null;
            string[] properties = PropertyName.Split('.');

            foreach (string name in properties)
            {
                pi = baseObject.GetType().GetProperty(name);
                if (pi == null) return null;

                // Get the value of this property
                baseObject = pi.GetValue(baseObject, NoIndexParameters);
            }

            //return the value
            if (baseObject != null)
            {
              return baseObject.ToString();
            }

            return "";
        }

        /// <summary>
        /// Returns the value of the first pair whose key equals the name exactly, or "" when none
        /// does.
        /// </summary>
        private string GetPropertyFromMergeFieldName(string MergeFieldName)
        {
          for (int i = 0; i < MappedFields.Count; i++)
          {
            if (MappedFields[i].Key == MergeFieldName)
            {
              return MappedFields[i].Value;
            }
          }
          return "";
        }
    }
}
