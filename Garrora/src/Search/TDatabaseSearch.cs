/*
 * Runs a free-text search across database tables and returns the hits as DatabaseSearchResult
 * items. Search uses the SQL Server path when the configured database type is SQLServer and the
 * generic path otherwise. The SQL Server path calls the SearchAllTables procedure and drops rows
 * whose table and column match an exclusion pair. It loads each remaining row as a TBase and
 * replaces addresses, contact items and notes with the object that owns them. When the caller does
 * not ask for all results, Search keeps only results whose object's table appears in the caller's
 * list of object descriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Core;
using Garrora.Data;
using System.Data.Common;
using Core.Exceptions;

namespace Garrora.Search
{
    /// <summary>
    /// Holds one hit: the object to show, the text that matched, the object's ToString taken at
    /// construction, and a type label.
    /// </summary>
    public class DatabaseSearchResult
    {
        public TBase TBaseObject { get; set; }
        public string ObjectType { get; set; }
        public string SearchText { get; set; }
        public string ObjectToString { get; set; }

        public DatabaseSearchResult(TBase baseObject, string searchText) : this(baseObject, searchText, "")
        {

        }

        public DatabaseSearchResult(TBase baseObject, string searchText, string objectDescription)
        {
            // With a null object the constructor leaves every property null, so results can exist
            // with no TBaseObject; Search removes those only when it filters.
            if (baseObject == null)
                return;

            TBaseObject = baseObject;
            SearchText = searchText;
            ObjectToString = baseObject.ToString();
            // Only an exact empty string selects the object's own friendly name; a null
            // description does not equal "" and is stored as a null ObjectType.
            if(objectDescription == "")
            {
                ObjectType = baseObject._objectFriendlyName;
            }
            else
            {
                ObjectType = objectDescription;
            }
        }
    }

    public class DatabaseSearch
    {
        private class GenericSQLSearch
        {
            /// <summary>
            /// A column qualifies only when the exclusion list allows it and its type text contains
            /// one of four bracketed text types, e.g. "[nvarchar](50)" passes while "[int]" fails.
            /// With the brackets, "[text]" does not match inside "[ntext]", so both are tested.
            /// </summary>
            bool searchableColumn(string tableName, string columnName, string columnType)
            {
                bool searchable = false;

                searchable = TSearchExclusion.ShouldSearchThis(tableName, columnName);

                if (searchable)
                {
                    searchable = columnType.Contains("[nvarchar]");
                    if (!searchable)
                        searchable = columnType.Contains("[varchar]");
                    if (!searchable)
                        searchable = columnType.Contains("[ntext]");
                    if (!searchable)
                        searchable = columnType.Contains("[text]");
                }
                return searchable;
            }

            /// <summary>
            /// Builds one OR chain over the given columns with each single quote in the search text
            /// doubled, so O'Neil becomes O''Neil. The trailing 1=0 closes the last "or" and makes
            /// an empty column list match nothing; for columns A and B it gives: select * from T
            /// where (  A like '%x%' or  B like '%x%' or  1=0 ).
            /// </summary>
            string buildSearchSQL(ArrayList cols, String tableName, string searchFor)
            {
                string cmd = String.Format("select * from {0} where ( ", tableName);
                string escapedSearchFor = (searchFor ?? "").Replace("'", "''");
                foreach (TBase.columnInfo theColumn in cols)
                {
                    cmd += String.Format(" {0} like '%{1}%' or ", theColumn.columnName, escapedSearchFor);
                };
                cmd += " 1=0 ) ";

                return cmd;
            }

            public List<DatabaseSearchResult> Results = new List<DatabaseSearchResult>();

            public GenericSQLSearch(string searchFor)
            {

            }
        }

        private class SQLServerSearch
        {
            public List<DatabaseSearchResult> Results = new List<DatabaseSearchResult>();

            public SQLServerSearch(string searchFor)
            {
                // ExecuteSQLGetDR fills conn through ref, and the finally block closes it once the
                // rows have been read.
                DbConnection conn = null;

                // Single quotes are doubled before the text is placed inside the quoted argument
                // to SearchAllTables; a null search text becomes an empty string.
                var reader = Sql.ExecuteSQLGetDR(ref conn, "exec SearchAllTables '" + (searchFor ?? "").Replace("'", "''") + "'");
                if (reader == null)
                    return;
                try
                {
                    string tableName, columnName, value;
                    int ID;

                    // Exclusion pairs are fetched once per search and reused for every row.
                    var exclusions = TSearchExclusion.GetExclusionPairs();

                    while (reader.Read())
                    {
                        tableName = reader["tableName"].ToString();
                        columnName = reader["columnName"].ToString();
                        value = reader["value"].ToString();
                        // Each row must supply tableName, columnName, value and an id that
                        // converts to Int32.
                        ID = Convert.ToInt32(reader["id"]);

                        // if searching catalog not of interest.. carry on
                        if (!shouldThisResultBeIncluded(tableName, columnName, exclusions))
                            continue;

                        // The row's table name and id are turned into the matching TBase object;
                        // the branches below decide what is actually reported for it.
                        TBase foundObject = Utils.ObjectFromTable(tableName, ID, TBase.eReadOptions.Any_USE_WITH_CARE);
                        TBase returnedObject = null;
                        TBase genericObject = null;

                        //Special case for Addresses, concatenate with name from the foreign table (the company)
                        if (foundObject is TAddress)
                        {
                            genericObject = null;
                            try
                            {
                                // The address is reported under its owner, found by ForeignTable
                                // and ForeignID; if the owner record is missing, the exception is
                                // swallowed and this row adds nothing.
                                genericObject = Utils.ObjectFromTable(((TAddress)foundObject).ForeignTable, ((TAddress)foundObject).ForeignID, TBase.eReadOptions.Any_USE_WITH_CARE);
                            }
                            catch (RecordNotFoundException) { }

                            if (genericObject != null)
                            {
                                // The label becomes the owner's friendly name plus " address", and
                                // the continue keeps the address object itself out of Results.
                                Results.Add(new DatabaseSearchResult(genericObject, value, genericObject._objectFriendlyName + " address"));
                            }
                            continue;
                        }
                        //Special case for ContactItems, concatenate with name from the foreign table (the company)
                        if (foundObject is TContactItem)
                        {
                            // A contact item with no address adds nothing; otherwise it is
                            // reported under the owner of its address, exactly like an address
                            // hit.
                            if (((TContactItem)foundObject).Address != null)
                            {
                                genericObject = null;
                                try
                                {
                                    genericObject = Utils.ObjectFromTable(((TContactItem)foundObject).Address.ForeignTable, ((TContactItem)foundObject).Address.ForeignID, TBase.eReadOptions.Any_USE_WITH_CARE);
                                }
                                catch (RecordNotFoundException) { }

                                if (genericObject != null)
                                {
                                    Results.Add(new DatabaseSearchResult(genericObject, value, genericObject._objectFriendlyName + " address"));
                                }
                            }
                            continue;
                        }

                        if (foundObject is TNote)
                        {
                            //Note objects search on Description, we want to return the foreign object instead.
                            Results.Add(new DatabaseSearchResult(((TNote)foundObject).ForeignObject, value));
                        }
                        else
                        {
                            // Any other object, including a null foundObject, which fails every
                            // type test above, is reported as loaded.
                            returnedObject =foundObject;                            
                            Results.Add(new DatabaseSearchResult(returnedObject, value));
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns true at the first pattern that matches and false for an empty array; each
        /// element is tested with the same rules as matches.
        /// </summary>
        private static bool arrayContains(Array array, string lookfor)
        {
            bool returnVal = false;
            foreach (string s in array)
            {
                if (s.Contains('*'))
                {
                    Regex myRegex = new Regex(s.Replace("*", "(.+)").Replace("[", "\\[").Replace("]", "\\]"));
                    returnVal = myRegex.IsMatch(lookfor);
                }
                else
                {
                    returnVal = s == lookfor;
                }
                if (returnVal) break;
            }
            return returnVal;
        }

        /// <summary>
        /// A pattern without '*' must equal the text exactly, case included. With '*', each star
        /// becomes (.+), brackets are escaped, and the regex is not anchored: "Log*" becomes
        /// Log(.+), which matches "AuditLogs" but not "Log" alone, because (.+) needs at least one
        /// character.
        /// </summary>
        private static bool matches(string s, string lookfor)
        {
            bool returnVal = false;
            if (s.Contains('*'))
            {
                Regex myRegex = new Regex(s.Replace("*", "(.+)").Replace("[", "\\[").Replace("]", "\\]"));
                returnVal = myRegex.IsMatch(lookfor);
            }
            else
            {
                returnVal = s == lookfor;
            }
            return returnVal;
        }

        /// <summary>
        /// A result is kept unless some exclusion pair matches both its table and its column, and
        /// an empty list keeps everything. The loop does not stop at the first hit, but once the
        /// value is false it never returns to true.
        /// </summary>
        private static bool shouldThisResultBeIncluded(string tableName, string columnName, List<TSearchExclusion.ExclusionPair> ExclusionPairs)
        {
            bool shouldThisResultBeIncluded = true;
            foreach (TSearchExclusion.ExclusionPair ep in ExclusionPairs)
            {
                if (matches(ep.TableName, tableName)
                    && matches(ep.ColumnName, columnName))
                {
                    shouldThisResultBeIncluded = false;
                }
            }

            return shouldThisResultBeIncluded;
        }

        // Searches for the string
        // If all is True all the matching objects are returned.
        // Otherwise only results whose objects are listed in includedObjects are returned.
        public static List<DatabaseSearchResult> Search(string searchFor, List<TConst.ObjectDescription> includedObjects, bool all)
        {
            List<DatabaseSearchResult> searchResults = new List<DatabaseSearchResult>();

            // The database type in the current context decides which search object builds the
            // result list.
            if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.SQLServer)
                searchResults = new SQLServerSearch(searchFor).Results;
            else
                searchResults = new GenericSQLSearch(searchFor).Results;

            // now filter for match to included objects if required
            if (!all)
            {
                List<DatabaseSearchResult> filteredResults = new List<DatabaseSearchResult>();
                foreach (DatabaseSearchResult dr in searchResults)
                {
                    // Results with no object are removed here, so they reach the caller only when
                    // all is true.
                    if (dr.TBaseObject != null)
                    {
                        // The runtime type is mapped to its table and compared with each included
                        // description's DatabaseTable. An address hit is therefore judged by the
                        // table of the owner it was replaced with.
                        string tableName = TConst.ObjectMetadata[dr.TBaseObject.GetType()].DatabaseTable;

                        TConst.ObjectDescription objDesc = includedObjects.Find(o => o.DatabaseTable == tableName);

                        if (objDesc != null)
                            filteredResults.Add(dr);
                    }
                }

                searchResults = filteredResults;
            }

            return searchResults;
        }
    }
}
