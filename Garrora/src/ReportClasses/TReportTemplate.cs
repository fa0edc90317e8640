/*
 * Holds a saved report definition (descriptor, chosen columns, search criteria, grouping, sorting,
 * grid filter and chart settings) and persists it in two ways. The main path is binary: Serialize
 * runs BinaryFormatter over the whole object and prefixes the bytes with a one-byte length and the
 * ASCII application version, and Deserialize strips that prefix, checks the version through
 * IsTemplateVersionOK unless told to skip it, rebuilds the object, then resolves or drops
 * classification-based criteria depending on whether the stored database GUID matches. SaveToFile
 * and ReadFromFile move those byte arrays to and from disk. A separate line-per-tag text format is
 * written by Save and read by the private Load through Process and the Construct methods, which
 * share the header, criteria and columns lists.
 */
using Garrora.Data;
using Garrora.Search;
using Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;

namespace Garrora.ReportClasses
{
    /// <summary>
    /// BinaryFormatter stores every instance field, private ones included, so every field type must
    /// be serializable and the field names and types make up the stored format.
    /// </summary>
    [Serializable]
    /// <summary>
    /// Class that represents a single AdvancedReport default
    /// </summary>
    public class TReportTemplate
    {
        public enum ePieLabelMode
        {
            PercentOnly,
            ValueOnly,
            PercentAndValue
        }
        //All Object must be serializable - binary serialized!
        public enum eReportType
        {
            Advance,
            Simple
        }
        /// <summary>
        /// Identifies the databse where the report was created
        /// The version is stored separately to ensure that we can always tell what version the report
        /// is in even if we can no longer hydrate it
        /// </summary>
        public string DB_GUID;
        public string ReportName;
        public ReportDescriptor reportDescriptor;
        public List<PropertyContainer> SelectedColumns;    //The columns that will be included in the report
        public List<PropertyContainer> SelectedSubObjetColumns;
        public TSearchCriteriaGroup SearchCriteria;  //The report search criteria that was used to define these columns
        /// <summary>
        /// Simple unless the full constructor passes another type; the parameterless constructor
        /// keeps this default.
        /// </summary>
        public eReportType ReportType = eReportType.Simple;
        /// <summary>
        /// These starting empty lists are replaced by whatever the full constructor receives, null
        /// included.
        /// </summary>
        public List<string> GroupedColumns = new List<string>();
        public List<Tuple<string, bool>> SortInfo = new List<Tuple<string, bool>>();
        public string GridFilter; //filter applied to XGrid
        /// <summary>
        /// Neither constructor sets the chart byte arrays; they stay null until assigned elsewhere.
        /// </summary>
        public byte[] ChartData;
        public byte[] ChartExData;
        public XReportSuperObject.eMultipleClassificationGroupingMode MultipleClassificationGroupingMode;
        public bool Combine2dXYCharts;
        public bool HorizontalLayout2dXYCharts;
        public ePieLabelMode PieLabelMode;
        public bool ChartTouched;
        public string ChartType;

        /// <summary>
        /// Filled in file order by ReadHeader, ReadCriteria and ReadColumns during Load; they are
        /// instance fields, so the binary serializer stores them too.
        /// </summary>
        private List<KeyValuePair<string, string>> header = new List<KeyValuePair<string, string>>();
        private List<KeyValuePair<string, string>> criteria = new List<KeyValuePair<string, string>>();
        private List<KeyValuePair<string, string>> columns = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Running count of UTF-8 bytes written by the Save helpers; nothing resets it, so it
        /// accumulates across Save calls on the same instance.
        /// </summary>
        int FilePos;

        /// <summary>
        /// Every argument is stored by reference; DB_GUID and the chart byte arrays are left for
        /// Serialize and other code to fill.
        /// </summary>
        public TReportTemplate(string name, ReportDescriptor descriptor, TSearchCriteriaGroup SearchCriteria, List<PropertyContainer> selectedColumns, List<PropertyContainer> subObjectList, eReportType reportType, List<string> groupedColumns, List<Tuple<string, bool>> sortInfo, XReportSuperObject.eMultipleClassificationGroupingMode multipleClassificationGroupingMode, string gridFilter, bool combine2dxycharts, bool horizontallayout2dxycharts, ePieLabelMode pieLabelMode, bool chartTouched)
        {
            this.ReportName = name;
            this.reportDescriptor = descriptor;
            this.SelectedColumns = selectedColumns;
            this.SearchCriteria = SearchCriteria;
            this.SelectedSubObjetColumns = subObjectList;
            this.ReportType = reportType;
            this.GroupedColumns = groupedColumns;
            this.SortInfo = sortInfo;
            this.MultipleClassificationGroupingMode = multipleClassificationGroupingMode;
            this.GridFilter = gridFilter;
            this.Combine2dXYCharts = combine2dxycharts;
            this.HorizontalLayout2dXYCharts = horizontallayout2dxycharts;
            this.PieLabelMode = pieLabelMode;
            this.ChartTouched = chartTouched;
        }

        /// <summary>
        /// Leaves reportDescriptor, SelectedColumns and SearchCriteria null, while GroupedColumns
        /// and SortInfo keep their empty lists.
        /// </summary>
        public TReportTemplate()
        {
        }

        /// <summary>
        /// Copies each column's Description over its PropertyName; SelectedColumns must not be
        /// null.
        /// </summary>
        public void SetPropertyNames()
        {
            foreach (PropertyContainer pc in this.SelectedColumns)
            {
                pc.PropertyName = pc.Description;
            }
        }

        public static byte[] Serialize(TReportTemplate template)
        {
            byte[] retVal = null;
            byte[] reportVersion = null;

            if (template != null)
            {
                // Stamps the current database GUID into the caller's template before serializing,
                // so Deserialize can later tell whether it is opened on the same database.
                template.DB_GUID = Settings.System.Database_GUID;
            }

            MemoryStream stream = new MemoryStream();

            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            try
            {
                binaryFormatter.Serialize(stream, template);
            }
            catch (System.Runtime.Serialization.SerializationException e)
            {
                // Only SerializationException is logged here; it and any other exception still
                // propagate, after the finally block runs.
                Console.WriteLine("Failed to serialize. Reason: " + e.Message);
                throw;
            }
            finally
            {
                // The finally block runs even when serialization throws, but the built array is
                // returned only on success. GetBuffer returns the stream's whole internal buffer,
                // which can be longer than the written data, so the stored payload may end with
                // unused zero bytes.
                retVal = stream.GetBuffer();

                //Get our version number
                string sVersion = TContext.Current.ApplicationVersion;
                //Convert our version number into a byte
                byte[] bVersion = System.Text.Encoding.ASCII.GetBytes(sVersion);
                //Since the version number is a variable length we need to prepend the byte arry with a length indicator
                reportVersion = new byte[retVal.Length + bVersion.Length + 1];

                int w = 0;
                //set the length byte
                reportVersion[w] = (byte)(bVersion.Length);
                w++;

                //Write the version number
                for (int i = 0; i < bVersion.Length; i++)
                {
                    reportVersion[w] = bVersion[i];
                    w++;
                }

                //Write the report data
                for (int i = 0; i < retVal.Length; i++)
                {
                    reportVersion[w] = retVal[i];
                    w++;
                }

                stream.Close();       //Save and clean up
                stream.Flush();
                stream.Dispose();
            }

            // Reached only when serialization succeeded.
            return reportVersion;
        }

        /// <summary>
        /// Writes the bytes as given; OpenOrCreate does not truncate, so when an existing file is
        /// longer than data, its bytes past data.Length remain.
        /// </summary>
        public static void SaveToFile(string filename, byte[] data)
        {
            try
            {
                System.IO.FileStream fs = new FileStream(filename, FileMode.OpenOrCreate);

                try
                {
                    fs.Write(data, 0, data.Length);
                }
                finally
                {
                    fs.Flush();     //Save and clean up
                    fs.Close();
                    fs.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including opening the file or a null data array, is written to the
                // console and rethrown.
                Console.Write(ex.ToString());
                throw;
            }
        }

        public static byte[] ReadFromFile(string filename)
        {
            byte[] fileBytes = null;

            // Opening happens outside the try, so a missing file throws straight to the caller.
            System.IO.FileStream fs = new FileStream(filename, FileMode.Open);

            try
            {
                // The buffer is sized to the whole file, which is then handed back unchanged for
                // Deserialize to split.
                fileBytes = new byte[fs.Length];

                fs.Read(fileBytes, 0, (int)fs.Length);
            }
            finally
            {
                fs.Flush();     //Save and clean up
                fs.Close();
                fs.Dispose();
            }
            return fileBytes;
        }

        /// <summary>
        /// Decides whether a template's stored version may be opened by this application; SIREDemo
        /// skips the check entirely.
        /// </summary>
        private static bool IsTemplateVersionOK(byte[] templateDataVersion)
        {
            var majorFlavour = TContext.Current.ApplicationFlavour.Major;
            if (majorFlavour == Core.eMajorFlavour.SIREDemo) { return true; }

            string newTemplateVersion = System.Text.Encoding.ASCII.GetString(templateDataVersion);

            string appVersion = TContext.Current.ApplicationVersion;
            
            bool retVal = true;

            int[] templateVersion = GetVersionArray(newTemplateVersion);
            int[] applicationVersion = GetVersionArray(appVersion);
            // The comparison runs only when both versions split into exactly four numbers; any
            // other shape, an empty version included, is accepted.
            if (applicationVersion.Length == 4 && templateVersion.Length == 4)
            {
                bool majorVersionIsOk = templateVersion[0] <= applicationVersion[0];
                bool minorVersionIsOk = templateVersion[1] <= applicationVersion[1] || templateVersion[0] < applicationVersion[0];
                bool secondMinorVersionIsOk = templateVersion[2] <= applicationVersion[2];
                // The fourth number never affects the result.
                bool thirdMinorVersionIsOk = true;

                if (!secondMinorVersionIsOk)
                {
                    secondMinorVersionIsOk = templateVersion[1] < applicationVersion[1] || templateVersion[0] < applicationVersion[0];
                }

                retVal = majorVersionIsOk && minorVersionIsOk && secondMinorVersionIsOk && thirdMinorVersionIsOk;
            }

            return retVal;
        }

        private static int[] GetVersionArray(string version)
        {
            // Empty entries are dropped, so 4..2 gives two numbers; Int32.Parse throws
            // FormatException on a part such as 2a, and that exception reaches Deserialize's
            // caller unconverted because the check runs before the try.
            string[] v = version.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            int[] retVal = new int[v.Length];
            int x = 0;

            foreach (var ver in v)
            {
                retVal[x] = Int32.Parse(ver);
                x++;
            }

            return retVal;
        }

        public static TReportTemplate Deserialize(byte[] byteBuffer, bool overrideVersionCheck, string databaseGUID = "")
        {
            // An omitted or empty GUID means the template is compared with the current database.
            if (string.IsNullOrEmpty(databaseGUID)) { databaseGUID = Settings.System.Database_GUID; }
            string sVersion;
            TReportTemplate retVal = null;
            byte[] reportTemplateData = null;
            bool isVersionOK = false;

            //Since we now store the version number before the template data the first
            //thing that we need to do is split the template data and version number
            if (byteBuffer.Length > 1)
            {
                //The first byte is a length byte
                byte bVersionLength = byteBuffer[0];
                //confirm that we have enough bytes to re-populate the version number
                if (byteBuffer.Length > (bVersionLength + 1))
                {
                    // Bytes 1 to bVersionLength hold the version; for a 100-byte buffer with a
                    // length byte of 8, the version occupies bytes 1 to 8 and the payload bytes 9
                    // to 99, 91 bytes in all.
                    byte[] reportVersionData = new byte[bVersionLength];
                    int w = 0;
                    for (int l = 0; l < bVersionLength; l++)
                    {  //l+1 Skips the length byte
                        reportVersionData[w] = byteBuffer[l + 1];
                        w++;
                    }

                    //Determine if the platforms version is valid

                    if (overrideVersionCheck == false)
                    {
                        // overrideVersionCheck true opens the template whatever version it
                        // records.
                        isVersionOK = IsTemplateVersionOK(reportVersionData);
                    }
                    else
                    {
                        isVersionOK = true;
                    }
                    if (isVersionOK)
                    {
                        int StartingByte = 0;
                        // BinaryFormatter output itself begins with a zero byte, so a buffer with
                        // no version prefix reads as length 0, gets an empty version that
                        // IsTemplateVersionOK accepts, and is handed to the formatter whole from
                        // index 0.
                        if (bVersionLength > 0)
                        {
                            StartingByte = bVersionLength + 1;
                        }
                        reportTemplateData = new byte[byteBuffer.Length - StartingByte];
                        int v = StartingByte;
                        w = 0;
                        for (int l = v; l < byteBuffer.Length; l++)
                        {
                            reportTemplateData[w] = byteBuffer[l];
                            w++;
                        }
                    }
                    else
                    {
                        sVersion = System.Text.Encoding.ASCII.GetString(reportVersionData);
                        // NeedsVersion carries the version the template was saved with, so callers
                        // can report which release is required.
                        throw new InvalidTemplateVersionException("Invalid template: this template was created in a newer version of Garrora4.\r\n\r\nCreated in " + sVersion + " this Version is " + TContext.Current.ApplicationVersion + "\r\n\r\nPlease upgrade your version of Garrora4 to be able to use this report", System.Text.Encoding.ASCII.GetString(reportVersionData));
                    }
                }
            }

            // If the buffer is 1 byte or shorter, too short for its stated version, or null, the
            // payload is never assigned and this line throws before the try, so that error is not
            // converted into InvalidTemplateVersionException.
            MemoryStream stream = new MemoryStream(reportTemplateData);

            try
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf =
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                // Any failure here, including a payload that is not a TReportTemplate, is logged
                // and rethrown as InvalidTemplateVersionException with an empty NeedsVersion.
                retVal = (TReportTemplate)bf.Deserialize(stream);
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to deserialize. Reason: " + e.Message);
                throw new InvalidTemplateVersionException("Error Opening template, cannot read report data", "");
            }
            finally
            {
                stream.Close();
                stream.Flush();
                stream.Dispose();
            }
            if (retVal != null)
            {
                // Classification criteria are resolved only when the stored GUID matches;
                // otherwise they are removed. A null SearchCriteria is neither an item nor a
                // group, so the call does nothing. The return value for the root group is ignored
                // because removals happen inside it.
                DeSerialiseSetClassifications(retVal.SearchCriteria, retVal.DB_GUID == databaseGUID);
            }
            return retVal;
        }

        /// <summary>
        /// Used after a Deserialise to set the TClassification object of a TSearchCriteriaItem
        /// </summary>
        /// <param name="searchItem"></param>
        /// <param name="isSameDB">if true we are opening a saved Report on the same database so retrive TClassifications by ID
        ///                        else we are opening a report on another database so classification items are removed
        /// </param>
        /// <returns>true if the item should be removed from its group</returns>
        public static bool DeSerialiseSetClassifications(TSearchItem searchItem, bool isSameDB)
        {
            bool removeme = false;
            // ClassificationValueID is checked before FreeClassificationID, so an item carrying
            // both takes the value path; neither ID being positive leaves the item as it is.
            if (searchItem is TSearchCriteriaItem)
            {
                TSearchCriteriaItem sic = (TSearchCriteriaItem)searchItem;
                try
                {
                    if (isSameDB)
                    {
                        if (sic.ClassificationValueID > 0)
                        {
                            // A value ID is replaced by the root of that value's classification,
                            // whereas a free ID uses the classification itself; both are read with
                            // the Archived option.
                            sic.UnprocessedFieldDescriptor.Classification = new TClassification(sic.ClassificationValueID, TBase.eReadOptions.Archived).RootClassification;
                        }
                        else if (sic.FreeClassificationID > 0)
                        {
                            sic.UnprocessedFieldDescriptor.Classification = new TClassification(sic.FreeClassificationID, TBase.eReadOptions.Archived);
                        }
                    }
                    else
                    {
                        // On another database, any item with a positive classification ID is
                        // flagged, while groups are never flagged themselves, so a group emptied
                        // this way remains as an empty group.
                        if (sic.ClassificationValueID > 0)
                        {
                            removeme = true;
                        }
                        else if (sic.FreeClassificationID > 0)
                        {
                            removeme = true;
                        }
                    }
                }
                catch (Core.Exceptions.RecordNotFoundException)
                {
                    //We failed to locate a classifification by ID, the item is left as it is
                }
            }
            else if (searchItem is TSearchCriteriaGroup)
            {
                // Removals are collected first and applied after the loop, so the Items collection
                // is not changed while it is being enumerated.
                List<TSearchItem> removelist = new List<TSearchItem>();

                foreach (TSearchItem si in ((TSearchCriteriaGroup)searchItem).Items)
                {
                    if (DeSerialiseSetClassifications(si, isSameDB))
                    {
                        removelist.Add(si);
                    }
                }
                foreach (TSearchItem si in removelist)
                {
                    ((TSearchCriteriaGroup)searchItem).Items.Remove(si);
                }
            }

            return removeme;
        }

        /// <summary>
        /// CreateNew throws if the file already exists. The sections are written in the order
        /// Process reads them back, and reportDescriptor, SearchCriteria and SelectedColumns must
        /// all be set.
        /// </summary>
        public void Save(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.CreateNew);

            try
            {
                WriteFileHeader(fs);
                WriteReportDescriptor(fs);
                FileWriteString(fs, "<CRITERIA>");
                WriteReportSearchCriteira(fs, SearchCriteria);
                FileWriteString(fs, "</CRITERIA>");
                FileWriteString(fs, "<COLUMNS>");
                WriteReportColumns(fs);
                FileWriteString(fs, "</COLUMNS>");
                WriteReportFooter(fs);
            }
            finally
            {
                fs.Flush();     //Save and clean up
                fs.Close();
                fs.Dispose();
            }
        }

        /// <summary>
        /// Reads a file written by Save: Process fills the three key/value lists, then the
        /// descriptor and criteria are rebuilt from them.
        /// </summary>
        private void Load(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Open);
            StreamReader sr = new StreamReader(fs);

            try
            {
                // Any exception from these steps is caught and discarded, leaving whatever had
                // been filled in up to that point.
                Process(sr);
                ConstructReportDescriptor();
                ConstructCriteria();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                sr.Close();
                sr.Dispose();     //Save and clean up
                fs.Close();
                fs.Dispose();
            }
        }

        /// <summary>
        /// Each loop skips lines until its opening tag, then records every line up to and including
        /// the closing tag, so the tag lines themselves also become entries. ReadLine returns null
        /// at end of file, so a missing closing tag ends in an exception that Load discards.
        /// </summary>
        private void Process(StreamReader sr)
        {
            string line = "";

            bool isHeader = false;
            do
            {
                line = sr.ReadLine();

                if (line.Contains("<ReportHeader>"))
                {
                    isHeader = true;
                }

                if (isHeader)
                {
                    ReadHeader(line);
                }
            } while (!line.Contains("</ReportHeader>"));

            bool isCriteria = false;
            do
            {
                line = sr.ReadLine();

                if (line.Contains("<CRITERIA>"))
                {
                    isCriteria = true;
                }

                if (isCriteria)
                {
                    ReadCriteria(line);
                }
            } while (!line.Contains("</CRITERIA>"));

            bool isColumns = false;
            do
            {
                line = sr.ReadLine();

                if (line.Contains("<COLUMNS>"))
                {
                    isColumns = true;
                }

                if (isColumns)
                {
                    ReadColumns(line);
                }
            } while (!line.Contains("</COLUMNS>"));
        }

        /// <summary>
        /// Header, criteria and column lines are all split the same way into a tag name and the
        /// text between the tags.
        /// </summary>
        private void ReadHeader(string line)
        {
            string Property = this.GetProperty(line);
            string Value = this.GetValue(line);

            this.header.Add(new KeyValuePair<string, string>(Property, Value));
        }

        private void ReadCriteria(string line)
        {
            string Property = this.GetProperty(line);
            string Value = this.GetValue(line);

            this.criteria.Add(new KeyValuePair<string, string>(Property, Value));
        }

        private void ReadColumns(string line)
        {
            string Property = this.GetProperty(line);
            string Value = this.GetValue(line);

            this.columns.Add(new KeyValuePair<string, string>(Property, Value));
        }

        private void ConstructReportDescriptor()
        {
            this.reportDescriptor = new ReportDescriptor();
            foreach (KeyValuePair<string, string> kp in this.header)
            {
                try
                {
                    // Each header entry sets the descriptor property of the same name; keys with
                    // no matching property, such as the ReportHeader tag lines, are skipped.
                    PropertyInfo p = reportDescriptor.GetType().GetProperty(kp.Key);
                    if (p != null)
                    {
                        // The value is always a string, so a property of any other type makes
                        // SetValue throw and that entry is skipped by the empty catch.
                        p.SetValue(this.reportDescriptor, kp.Value, null);
                    }
                }
                catch
                {
                    //invalid descriptor value, problem reading this version
                    //of file in this version of code!
                }
            }
        }


        private void ConstructCriteria()
        {
            bool isGroup = false;
            bool isItem = false;

            TSearchCriteriaItem sciItem = null;    //we now construct the criteria as we read

            // Walks the flat entry list in file order, sending each key/value pair to the current
            // item when inside one, otherwise to the group.
            foreach (KeyValuePair<string, string> kp in this.criteria)
            {
                if (kp.Key == "SearchCriteriaGroup")
                {
                    isGroup = true;
                    // Every group tag assigns a fresh group to SearchCriteria, and each closed
                    // item is added to whatever SearchCriteria holds at that moment.
                    this.SearchCriteria = new TSearchCriteriaGroup();
                }
                else if (kp.Key == "/SearchCriteriaGroup")
                {
                    isGroup = false;
                }

                if (kp.Key == "SearchCriteriaItem")
                {
                    isItem = true;
                    sciItem = new TSearchCriteriaItem();
                }
                else if (kp.Key == "/SearchCriteriaItem")
                {
                    // An item closing tag before any group tag would find SearchCriteria null.
                    this.SearchCriteria.Items.Add(sciItem);
                    isItem = false;
                }

                // Tag keys reach the setters too, but no property carries their names, so they set
                // nothing.
                if (isGroup && !isItem)
                {
                    this.SetSearchCriteiraProperties(this.SearchCriteria, kp);
                }
                if (isItem)
                {
                    this.SetSearchCriteiraProperties(sciItem, kp);
                }
            }
        }


        private void ConstructCriteria2(TSearchCriteriaGroup currGroup, int flatListPos)
        {
            int pos = flatListPos;

            while (flatListPos < this.criteria.Count)
            {
                KeyValuePair<string, string> kp = this.criteria[pos];

                if (kp.Value == "SearchCriteriaGroup")
                {
                    TSearchCriteriaGroup sg = new TSearchCriteriaGroup();
                    if (this.SearchCriteria == null) { this.SearchCriteria = sg; }
                    ConstructCriteria2(sg, pos);
                }
                else if (kp.Value == "SearchCriteriaItem")
                {
                    TSearchCriteriaItem sci = new TSearchCriteriaItem();
                }

                pos++;
            }
        }

        private void SetSearchCriteiraProperties(TSearchCriteriaGroup sg, KeyValuePair<string, string> kp)
        {
            System.Reflection.PropertyInfo p = sg.GetType().GetProperty(kp.Key);
            if (p != null)
            {
                // Uses Convert.ChangeType alone, so the target property must be a type it can
                // produce from a string; failures propagate to Load.
                p.SetValue(sg, Convert.ChangeType(kp.Value, p.PropertyType), null);
            }
        }

        private void SetSearchCriteiraProperties(TSearchCriteriaItem sg, KeyValuePair<string, string> kp)
        {
            System.Reflection.PropertyInfo p = sg.GetType().GetProperty(kp.Key);
            if (p != null)
            {
                if (p.PropertyType.IsEnum)
                {
                    // Enum properties are parsed by name, matching the ToString output
                    // WriteReportSearchCriteira writes for Operator and
                    // OriginalClassificationOperator.
                    p.SetValue(sg, Enum.Parse(p.PropertyType, kp.Value), null);
                }
                else
                {
                    p.SetValue(sg, Convert.ChangeType(kp.Value, p.PropertyType), null);
                }
            }
        }

        private void ConstructColumns()
        {
        }

        /// <summary>
        /// For a tag at the start of the line, such as &lt;Category&gt;Sales&lt;/Category&gt;,
        /// start is 1 and len is 9-1 = 8, giving Category; a closing tag line gives its name with
        /// the slash, for example /SearchCriteriaGroup. The arithmetic assumes the tag begins the
        /// line, as the Save helpers write it.
        /// </summary>
        private string GetProperty(string line)
        {
            int start = line.IndexOf("<") + 1;
            int len = line.IndexOf(">") + line.IndexOf("<") - 1;

            if (start > 0 && len > 0 && start + len < line.Length)
            {
                return line.Substring(start, len);
            }
            else
            {
                // Lines with no angle bracket, or an empty line, give an empty name.
                return "";
            }
        }

        /// <summary>
        /// Takes the text between the first '&gt;' and the last '&lt;':
        /// &lt;Category&gt;Sales&lt;/Category&gt; gives start 10 and len 15-9-1 = 5, so Sales. An
        /// empty element or a tag-only line makes len zero or negative, so the value is empty.
        /// </summary>
        private string GetValue(string line)
        {
            int start = line.IndexOf(">") + 1;
            int len = line.LastIndexOf("<") - line.IndexOf(">") - 1;

            if (start > 0 && len > 0 && start + len < line.Length)
            {
                return line.Substring(start, len);
            }
            else
            {
                return "";
            }
        }

        private void FileWriteString(FileStream fs, string Data)
        {
            StringBuilder sb = new StringBuilder();

            // AppendLine ends the text with Environment.NewLine, so each written tag is a separate
            // line for ReadLine; FilePos grows by the UTF-8 byte count.
            sb.AppendLine(Data);

            byte[] bf = Encoding.UTF8.GetBytes(sb.ToString());

            fs.Write(bf, 0, bf.Length);

            FilePos += bf.Length;
        }

        private void WriteFileHeader(FileStream fs)
        {
            StringBuilder sb = new StringBuilder();

            // This opening line is skipped by Process, which starts reading at <ReportHeader>.
            sb.AppendLine("<GARRORA_REPORT>");

            byte[] bf = Encoding.UTF8.GetBytes(sb.ToString());

            fs.Write(bf, 0, bf.Length);

            FilePos += bf.Length;
        }

        private void WriteReportDescriptor(FileStream fs)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("<ReportHeader>");
            // Values are written without escaping; a value containing '<' or '>' still reads back
            // because GetValue spans from the first '>' to the last '<', but a line break inside a
            // value would split the entry.
            sb.AppendLine("<Category>" + this.reportDescriptor.Category + "</Category>");
            sb.AppendLine("<Description>" + this.reportDescriptor.Description + "</Description>");
            // The type-valued properties write an empty element when null and their ToString text
            // otherwise.
            sb.AppendLine("<ResultObjectType>" + (this.reportDescriptor.ResultObjectType != null ? this.reportDescriptor.ResultObjectType.ToString() : "") + "</ResultObjectType>");
            sb.AppendLine("<SearchableFieldClass>" + (this.reportDescriptor.SearchableFieldClass != null ? this.reportDescriptor.SearchableFieldClass.ToString() : "") + "</SearchableFieldClass>");
            sb.AppendLine("<SearchClass>" + (this.reportDescriptor.SearchClass != null ? this.reportDescriptor.SearchClass.ToString() : "") + "</SearchClass>");
            sb.AppendLine("</ReportHeader>");

            byte[] bf = Encoding.UTF8.GetBytes(sb.ToString());

            fs.Write(bf, 0, bf.Length);

            FilePos += bf.Length;
        }

        private void WriteReportSearchCriteira(FileStream fs, TSearchCriteriaGroup currentGroup)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("<SearchCriteriaGroup>");
            sb.AppendLine("<Description>" + currentGroup.Description + "</Description>");
            sb.AppendLine("<LogicOperator>" + currentGroup.LogicOperator.ToString() + "</LogicOperator>");

            //
            //As this is a group we need to iterate down to get the items and other groups
            //
            foreach (TSearchItem si in currentGroup.Items)
            {
                // Text gathered so far is written before recursing, so the nested group's output
                // follows this group's opening lines in the file; without the flush the child's
                // text would come first.
                if (si.GetType() == typeof(TSearchCriteriaGroup))
                {
                    byte[] pending = Encoding.UTF8.GetBytes(sb.ToString());
                    fs.Write(pending, 0, pending.Length);
                    FilePos += pending.Length;
                    sb.Clear();
                    this.WriteReportSearchCriteira(fs, si as TSearchCriteriaGroup);
                }
                else
                {

                    // Anything that is not exactly TSearchCriteriaGroup is cast to
                    // TSearchCriteriaItem.
                    TSearchCriteriaItem sci = (TSearchCriteriaItem)si;

                    sb.AppendLine("<SearchCriteriaItem>");
                    sb.AppendLine("<ClassificationTable>" + sci.ClassificationTable + "</ClassificationTable>");
                    sb.AppendLine("<ClassificationValueID>" + sci.ClassificationValueID.ToString() + "</ClassificationValueID>");
                    sb.AppendLine("<Field>" + sci.Field + "</Field>");
                    sb.AppendLine("<FreeClassificationID>" + sci.FreeClassificationID.ToString() + "</FreeClassificationID>");
                    sb.AppendLine("<Operator>" + sci.Operator.ToString() + "</Operator>");
                    sb.AppendLine("<OriginalClassificationOperator>" + sci.OriginalClassificationOperator.ToString() + "</OriginalClassificationOperator>");
                    // Value must not be null because ToString is called on it directly, whereas a
                    // null Value2 is written as an empty element.
                    sb.AppendLine("<Value>" + sci.Value.ToString() + "</Value>");

                    if (sci.Value2 != null)
                        sb.AppendLine("<Value2>" + sci.Value2.ToString() + "</Value2>");
                    else
                        sb.AppendLine("<Value2></Value2>");

                    sb.AppendLine("</SearchCriteriaItem>");
                }
            }

            // The closing tag goes into the buffer that the caller's loop continues with, keeping
            // nested groups in order.
            sb.AppendLine("</SearchCriteriaGroup>");

            byte[] bf = Encoding.UTF8.GetBytes(sb.ToString());

            fs.Write(bf, 0, bf.Length);

            FilePos += bf.Length;
        }

        private void WriteReportColumns(FileStream fs)
        {
            StringBuilder sb = new StringBuilder();

            foreach (PropertyContainer pc in this.SelectedColumns)
            {
                sb.AppendLine("<Column>");
                sb.AppendLine("<PropertyName>" + pc.PropertyName + "</PropertyName>");
                sb.AppendLine("<Description>" + pc.Description + "</Description>");
                // PropertyType must be non-null on every column, since ToString is called on it.
                sb.AppendLine("<PropertyType>" + pc.PropertyType.ToString() + "</PropertyType>");
                sb.AppendLine("</Column>");
            }

            byte[] bf = Encoding.UTF8.GetBytes(sb.ToString());

            fs.Write(bf, 0, bf.Length);

            FilePos += bf.Length;
        }


        private void WriteReportFooter(FileStream fs)
        {
            StringBuilder sb = new StringBuilder();

            // Process stops at </COLUMNS>, so this closing line is never read back by Load.
            sb.AppendLine("</GARRORA_REPORT>");

            byte[] bf = Encoding.UTF8.GetBytes(sb.ToString());

            fs.Write(bf, 0, bf.Length);

            FilePos += bf.Length;
        }
    }
}
