/*
 * Runs a merge through Word automation. The constructor starts Word, opens the template and
 * records each of its mail merge fields as a TMergeField holding the field code text and range.
 * Merge reopens the template once per record. For each field whose code starts with " MERGEFIELD",
 * it replaces every occurrence of that code text with the record's value, then shows Word.
 * Disconnect closes the current document and quits Word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using Garrora.Data;

namespace Garrora.MailMerge
{
    public class TMSWordMailMerge : TMailMergeBase, IMailMerge
    {
        private Object _WordPause = false;

        private Microsoft.Office.Interop.Word.Application _WordApp;
        private Microsoft.Office.Interop.Word.Document _WordDoc;
        private Microsoft.Office.Interop.Word.MailMerge _WordMerge;

        private int TotalFields = 0;
        
        public TMSWordMailMerge(string TemplateFilename, List<TBase> garroraObject) : base (TemplateFilename, garroraObject)
        {
            Connect();
            foreach (Microsoft.Office.Interop.Word.MailMergeField  fieldName in this._WordDoc.MailMerge.Fields)
            {
              this.MergeFields.Add(new TMergeField(fieldName.Code.Text, fieldName.Code));
            }
        }

        /// <summary>
        /// _WordMerge comes from the blank document created here, before CreateDocument replaces
        /// _WordDoc with the opened template.
        /// </summary>
        public void Connect()
        {
            //start word            
            _WordApp = new Microsoft.Office.Interop.Word.Application();

            //open document            
            _WordDoc = new Microsoft.Office.Interop.Word.Document();

            //retreive a ref to mailmerge
            _WordMerge = _WordDoc.MailMerge;            
            CreateDocument();
        }

        public void CreateDocument()
        {
          //open document
          Object MergeDoc = MergeDocument;
          // The template path is the file to open and the false is ConfirmConversions; every other
          // optional argument is left to Word's default.
          _WordDoc = _WordApp.Documents.Open(ref MergeDoc, ref TMailMergeBase.oFALSE, 
                                           ref MissingValue, ref MissingValue, ref MissingValue, ref MissingValue,
                                           ref MissingValue, ref MissingValue, ref MissingValue, ref MissingValue,
                                           ref MissingValue, ref MissingValue, ref MissingValue, ref MissingValue,
                                           ref MissingValue, ref MissingValue);

        }

        public void Disconnect()
        {
          _WordDoc.Close(ref  TMailMergeBase.MissingValue, ref  TMailMergeBase.MissingValue, ref  TMailMergeBase.MissingValue);
          _WordApp.Quit(ref TMailMergeBase.MissingValue, ref TMailMergeBase.MissingValue, ref TMailMergeBase.MissingValue);
        }

        public void Merge()
        {
            //for each customer inject the data into the document and save as a new instance        
            for (int i = 0; i < GarroraBaseObject.Count; i++)
            {
                //================================================================================                

                //create a copy of the document
                CreateDocument();
                _WordDoc.Activate();

                foreach (TMergeField fi in this.MergeFields)
                {
                  // TotalFields counts fields over all records and is never reset, e.g. 3 fields
                  // and 4 records give 12.
                  this.TotalFields++;
                  //range the text for this field to retrieve it's property value
                  Microsoft.Office.Interop.Word.Range rnge = (Microsoft.Office.Interop.Word.Range)fi.Code;
                  string fieldValue = rnge.Text;
                  string propertyvalue = "";

                  if (fieldValue.StartsWith(MERGE_FIELD_IDENTIFIER))
                  {                    
                    // The substring throws ArgumentOutOfRangeException when the code text has no
                    // backslash, and a null PropertyName makes the value lookup throw. The empty
                    // catch swallows both, so that field stays unreplaced and the loop moves on.
                    try
                    {
                        int posnext = fieldValue.IndexOf("\\");
                        int len = fieldValue.Length;
                        string displayText = fieldValue.Substring(11, posnext - 11).Trim();

                        propertyvalue = this.GetValueFromMergeField(fi.PropertyName, this.GarroraBaseObject[i]);

                        rnge.Select();

                        object ReplaceString = fieldValue;
                        object NewValue = propertyvalue;
                        object ReplaceMode = WdReplace.wdReplaceAll;
                        // With wdReplaceAll, every match of the field code text in the whole
                        // document content is replaced with the value, not only the selected
                        // range.
                        _WordDoc.Content.Find.Execute(ref ReplaceString, ref TMailMergeBase.MissingValue, ref TMailMergeBase.MissingValue,
                         ref TMailMergeBase.MissingValue, ref TMailMergeBase.MissingValue, ref TMailMergeBase.MissingValue,
                            ref TMailMergeBase.MissingValue, ref TMailMergeBase.MissingValue, ref TMailMergeBase.MissingValue,
                         ref NewValue, ref ReplaceMode, ref MissingValue, ref MissingValue, ref MissingValue, ref MissingValue);
                        
                    }
                    catch
                    {
                    }
                  }
                }
                //================================================================================
            }
            // The Word window is made visible only after all records have been processed.
            _WordApp.Visible = true;        
        }
    }    
}
