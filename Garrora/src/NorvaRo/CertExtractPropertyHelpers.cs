/*
 * Copies one named property out of JSON stored in certificate rows into a database column. Process
 * runs the given query, reads CertificateJson and ID from each row, and calls FindProperty to
 * locate the object whose PropertyName equals the field given at construction. It then writes each
 * found value into the named column of the certificate data table. Errors from single rows and
 * single updates are gathered and thrown together as an AggregateException once every update has
 * been attempted. ExtractedPropertyContainer is the shape each nested JSON object is read into.
 */
using Garrora.Data;
using Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;

namespace NorvaRo
{
    public class ExtractedPropertyContainer
    {
        public String PropertyName { get; set; }
        public object Value { get; set; }
        public string PropertyType { get; set; }

        /// <summary>
        /// Whitespace-only text counts as empty, while a number such as 0 converts to "0" and
        /// counts as a value.
        /// </summary>
        public bool HasValue()
        {
            return Value != null && !String.IsNullOrWhiteSpace(Value.ToString());
        }
    }

    public class PropertyMapContainer
    {
        public List<ExtractedPropertyContainer> PropertiesValues { get; set; } = new List<ExtractedPropertyContainer>();
    }



    public class FieldupdateInfo
    {
        public string Value { get; set; }
        public int CertID { get; set; }
    }


    public class PropertyMapFieldExtractor
    {
        const string JSONFieldName = "CertificateJson";
        const string IDFieldName = "ID";
        string Field { get; set; }

        string DatabaseFieldname { get; set; }

        /// <summary>
        /// The first argument is matched against PropertyName in the JSON; the second names the
        /// column that receives the value.
        /// </summary>
        public PropertyMapFieldExtractor(string fieldToExtract, string databaseFieldName)
        {
            Field = fieldToExtract;
            DatabaseFieldname = databaseFieldName;
        }

        /// <summary>
        /// The query must return columns named CertificateJson and ID; if either is missing,
        /// GetOrdinal throws IndexOutOfRangeException, which is caught, and the method ends without
        /// updating anything or throwing.
        /// </summary>
        public void Process(string sql)
        {
            DbConnection connection = null;
            // The connection is filled in through the ref argument, and both it and the reader are
            // disposed in the finally block.
            var fields = Sql.ExecuteSQLGetDR(ref connection, sql);
            try
            {

            List<FieldupdateInfo> updates = new List<FieldupdateInfo>();

            bool OK = true;

            List<System.Exception> errors = new List<System.Exception>();
            int count = 0;

            if (fields.HasRows)
            {
                int JSONFieldID = -1;
                int  IDFieldId = -1;

                try
                {
                    JSONFieldID = fields.GetOrdinal(JSONFieldName);
                    IDFieldId = fields.GetOrdinal(IDFieldName);
                }
                catch(IndexOutOfRangeException)
                {
                    OK = false;
                }

                if (OK)
                {
                    while (fields.Read())
                    {
                        count++;
                        try
                        {
                            string json = fields.GetFieldValue<string>(JSONFieldID);
                            if (string.IsNullOrWhiteSpace(json)==false)
                            {
                                var found = FindProperty(json);
                                // A row whose JSON lacks the property, or holds it with an empty
                                // value, adds no update.
                                if (found != null && found.HasValue())
                                {
                                    FieldupdateInfo updateInfo = new FieldupdateInfo()
                                    {
                                        CertID =fields.GetFieldValue<int>(IDFieldId),
                                        Value = found.Value.ToString()
                                    };

                                    updates.Add(updateInfo);
                                }
                            }
                        }
                        catch (System.Exception exc)
                        {
                            errors.Add(exc);
                        }
                    }

                    // Updates start only after every row has been read, and one failing update
                    // does not stop the rest.
                    foreach (FieldupdateInfo update in updates)
                    {
                        try
                        {
                            // Single quotes in the value are doubled so that the text stays inside
                            // the SQL string literal.
                            Sql.Execute(Sql.Format("update {0} set [{1}]='{2}' where id={3}", TCertificateData.DatabaseTableName, DatabaseFieldname, update.Value.Replace("'", "''"), update.CertID));
                        }
                        catch (System.Exception ex)
                        {
                            errors.Add(ex);
                        }
                    }

                    // For example three rows, one of them with unreadable JSON, give two updates
                    // and then an AggregateException holding the one error.
                    if (errors.Count > 0)
                        throw new AggregateException(errors);
                }
            }
            }
            finally
            {
                fields?.Dispose();
                connection?.Dispose();
            }
        }

        /// <summary>
        /// The first StartObject raises depth to 1 and depth does not change after that, so every
        /// later object start, however deeply nested, is deserialized as a container and checked.
        /// Deserializing consumes the whole object, so objects nested inside one already read are
        /// not visited on their own. The first container whose PropertyName equals Field is
        /// returned, or null when none matches, and a deserialization failure propagates to the
        /// caller.
        /// </summary>
        public ExtractedPropertyContainer FindProperty(string json)
        {
            int depth = 0;

            JsonSerializer serializer = new JsonSerializer();
            
                // The text is encoded as UTF-8, so every character is kept before it is parsed.
                using (MemoryStream m = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    using (StreamReader r = new StreamReader(m))
                    {
                        using (JsonReader rr = new JsonTextReader(r))
                        {
                            while (rr.Read())
                            {
                                if (rr.TokenType == JsonToken.StartObject)
                                {
                                    if (depth == 1)
                                    {
                                        ExtractedPropertyContainer container = serializer.Deserialize<ExtractedPropertyContainer>(rr);

                                        if (container != null)
                                        {
                                            if (container.PropertyName == Field)
                                            {
                                                return container;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        depth++;
                                    }
                                }
                            }
                        }
                    }
                }
            
            return null;
        }

    }
}
