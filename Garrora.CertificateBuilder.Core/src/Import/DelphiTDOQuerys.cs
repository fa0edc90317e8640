using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.CertificateBuilder.Core.Import
{
    /// <summary>
    /// Maps a Delphi integer field's Tag to its FieldName, used to link multi-state buttons to
    /// database columns.
    /// </summary>
    public class DelphiTDOQuerys
    {
        public static Dictionary<int, DelphiTDOQuerys> TDOLines = new Dictionary<int, DelphiTDOQuerys>();
        public int Tag { get; set; }
        public string FieldName { get; set; }

        public DelphiTDOQuerys(DelphiObject Dobject)
        {
            int tag = 0;
            string fieldName = "";
            foreach (var line in Dobject.ObjectLines)
            {
                //check if tag
                if (line.Contains("Tag"))
                {
                    // Takes the text after the first '='; a line containing "Tag" without '='
                    // would throw, and a non-numeric value leaves tag at 0.
                    int.TryParse(line.Split('=')[1], out tag);
                }
                //else check if fieldname
                else if (line.Contains("FieldName"))
                {
                    string fn = line.Split('=')[1];
                    if (!string.IsNullOrEmpty(fn))
                    {
                        fieldName = fn;
                    }
                }
                
            }
            // Tag and FieldName stay unset unless a positive tag and a field name were both found.
            if (tag > 0 && !string.IsNullOrEmpty(fieldName))
            {
                Tag = tag;
                FieldName = fieldName.Trim();
            }

        }

        public override string ToString()
        {
            return this.FieldName;
        }

        /// <summary>
        /// Rebuilds the static map from scratch on each call, so earlier results are lost.
        /// </summary>
        public static void FindMultiStateTDOLines(DelphiObject root)
        {
            //find tdo table
            TDOLines.Clear();
            var tdoTables = root.Children.FindAll(r => r.DType == "TADOQuery");
            foreach (var tdoTable in tdoTables)
            {
                var tableFields = tdoTable.Children.FindAll(c => c.DType == "TIntegerField");
                //so we have a field type integer
                foreach (var field in tableFields)
                {
                    if (field.ObjectLines.Count > 1)
                    {
                        //so we have more than 1 line tdo field yet it is an integer field
                        //this will indicate its a multistate as the tag will indicate the button number
                        DelphiTDOQuerys TDO = new DelphiTDOQuerys(field);
                        // Add throws on a duplicate Tag; a field without a valid tag is skipped.
                        if (TDO.Tag > 0)
                            TDOLines.Add(TDO.Tag, TDO);
                    }
                }
            }

        }
    }
}
