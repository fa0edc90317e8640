/*
 * Reports on and drives the back-filling of document sizes for the DOCUMENT shell command, leaving
 * every result as text in OutputMessage. The two counting methods each run one count(*) against
 * [Document], split on whether EmbeddedFileSize is null. The flag display reads
 * Settings.General.UpdateEmbeddedFileSizeNeeded. ProcessDocuments calls proceseNext a given number
 * of times; each call looks for one document whose size is still null and saves it through
 * TDocument.Update. The reporting methods replace OutputMessage, while Help appends to it.
 */
using System;
using Garrora.Data;
using System.IO;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Security.Principal;
using Garrora.Skynet;
using System.Windows.Forms;


namespace Garrora.Utilities
{
    public partial class Shell
    {

        public partial class DocumentShell
        {

            #region < DOCUMENT >
            private bool DisplayDocumentFlag()
            {
                // The boolean setting is printed upper-cased, so the line reads TRUE or FALSE,
                // matching the wording of the help text.
                OutputMessage = String.Format("The process flag is currently set to {0}" + Environment.NewLine, Settings.General.UpdateEmbeddedFileSizeNeeded.ToString().ToUpper());
                OutputMessage += Environment.NewLine;
                OutputMessage += "When TRUE, the Postman task updates null file sizes one by one" + Environment.NewLine;
                OutputMessage += "When FALSE, it doesn't (shouldn't be set unless DOCUMENT NULL SIZE COUNT is 0, or there is a problem).";
                return true;
            }
            private bool NullSizeCount()
            {
                // Value is read straight off the nullable result, so if the call yields no value
                // this throws InvalidOperationException.
                int count = Garrora.Data.Sql.ExecuteGetFirstValue(Garrora.Data.Sql.Format("select count(*) from [Document] where [EmbeddedFileSize] is null ")).Value;
                OutputMessage = String.Format("There are {0} documents with a null size ", count);
                return true;
            }
            private bool NotNullSizeCount()
            {
                // This complements NullSizeCount: every row is either null or not null, so the two
                // counts always add up to the number of rows in [Document].
                int count = Garrora.Data.Sql.ExecuteGetFirstValue(Garrora.Data.Sql.Format("select count(*) from [Document] where [EmbeddedFileSize] is not null ")).Value;
                OutputMessage = String.Format("There are {0} documents with a non-null size ", count);
                return true;
            }
            private bool ProcessDocuments(bool onlyEmbedded, int number)
            {
                // counter counts only the calls that found and saved a document, not the attempts.
                int counter = 0;

                // number is used as given: zero or a negative value runs no iterations and reports
                // 0.
                for (int i = 0; i < number; i++)
                {
                    // When fewer matching rows exist than number, the reported count is smaller;
                    // for example, number 5 with no null-size documents left reports 0.
                    if (proceseNext(onlyEmbedded))
                    {
                        counter++;
                    }
                }

                if (onlyEmbedded)
                {
                    OutputMessage = String.Format("Processed {0} embedded documents with null size.", counter);
                }
                else
                {
                    OutputMessage = String.Format("Processed {0} null size documents.", counter);
                }
                return true;
            }
            private bool proceseNext(bool onlyEmbedded)
            {
                bool result = false;

                // With onlyEmbedded, the search is narrowed to rows that also have data, so
                // documents without stored content are passed over.
                string embeddedPart = "";
                if (onlyEmbedded) { embeddedPart = " and data is not null "; }

                // The count is checked first so that the id query only runs when a match exists.
                // Both queries must carry the same filter for this check to cover the fetch.
                // {!draft} is a placeholder that Sql.Format expands.
                if (Garrora.Data.Sql.ExecuteGetFirstValue(Garrora.Data.Sql.Format("select count(*) from [Document] where embeddedFileSize is null " + embeddedPart + " {!draft} ")).Value > 0)
                {
                    // There is no order by, so the database decides which matching id comes back;
                    // ExecuteGetFirstValue takes the first value returned.
                    int docID = Garrora.Data.Sql.ExecuteGetFirstValue(Garrora.Data.Sql.Format("select id from [Document] where embeddedFileSize is null " + embeddedPart + " {!draft} ")).Value;
                    TDocument doc = new TDocument(docID, TBase.eReadOptions.AnyButDraft);
                    // Locking is switched off and archived or deleted documents may be updated,
                    // because the query above does not exclude those rows. SomethingChanged is
                    // forced true because no property was edited, so the object counts as changed
                    // when Update runs.
                    doc.UseLockingForThisObject = false;
                    doc.CanUpdateArchivedOrDeleted = true;
                    doc.SomethingChanged = true;
                    doc.Update();
                    result = true;
                }
                return result;
            }
            private bool Help()
            {
                // Coalescing keeps any text already in OutputMessage and starts from empty
                // otherwise, so the help lines are appended after earlier output.
                OutputMessage = OutputMessage ?? "";
                OutputMessage += "Document command:" + Environment.NewLine;
                OutputMessage += Environment.NewLine;
                OutputMessage += "From build 181, the size of embedded documents are stored in the database. To save time, existing documents have ";
                OutputMessage += "their size calculated one by one, in the background, by the Postman. The DOCUMENT command allows this process ";
                OutputMessage += "to be monitored." + Environment.NewLine;
                OutputMessage += Environment.NewLine;
                OutputMessage += "DOCUMENT FLAG - Is the Postman processing documents slowly?" + Environment.NewLine;
                OutputMessage += "DOCUMENT FLAG = [TRUE | FALSE] - Set the Postman document processor." + Environment.NewLine;
                OutputMessage += "DOCUMENT NULL SIZE COUNT - The number of documents left to process (ideally, should be 0)." + Environment.NewLine;
                OutputMessage += "DOCUMENT NOT NULL SIZE COUNT - The number of documents processed. " + Environment.NewLine; 
                OutputMessage += "DOCUMENT PROCESS <number> - Update the size for <number> documents (<number> must be <= 500). " + Environment.NewLine;
                OutputMessage += "DOCUMENT PROCESS <number> EMBEDDED - Update the size for <number> (embedded only) documents (<number> must be <= 10). " + Environment.NewLine;
                OutputMessage += "DOCUMENT LIST <number> - Lists the biggest documents, with IDs. " + Environment.NewLine;
                OutputMessage += "DOCUMENT DELETE <ID> - Deletes the document from the database. IRREVERSIBLE USE WITH CARE. " + Environment.NewLine;
                OutputMessage += "DOCUMENT CHANGEPATH - Opens the Document Change Path Tool (You can also use command \"DCP\"). " + Environment.NewLine;
                return true;
            }
            #endregion

        }
    }
}
