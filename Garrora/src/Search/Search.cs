/*
 * Turns a tree of search criteria into SQL and uses it to load lists of records. A subclass of
 * TSearch supplies the primary table, the joins each criterion needs and the record types to load.
 * BuildWhere walks the criteria tree, TSearchQueryBuilder turns each leaf into a bracketed
 * condition, and BuildSQL wraps the joins and conditions in a SELECT whose shape depends on the
 * uniqueness mode. _BuildSQL and _GetViewList first reject trees that are cyclic, empty or reuse
 * an item, then add record-state filters before the statement goes through Sql.Format. The list
 * methods then either call a static GetSearchListSQL found by reflection or hand the SQL to an
 * XBase reader, and drop repeated IDs in code when the chosen SELECT can return them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garrora.Data;
using System.Data.SqlClient;
using System.Data;
using System.Reflection;
using GarroraLib = global::Garrora.Data.Sql.SqlServer;
using System.ComponentModel;
using Garrora.Data.X;
using Core.Exceptions;
using System.Data.SqlTypes;
using System.Globalization;

namespace Garrora.Search
{
    #region TSearch

    /// <summary>
    /// Base for the concrete searches. Subclasses fill in the abstract hooks for the table, the
    /// joins and the record types. The instance state is PreloadMode and the three include flags,
    /// and all of them are read while the SQL is being built. Set them before calling a list
    /// method, because changing them later has no effect on a statement already built.
    /// </summary>
    public abstract class TSearch
    {

        #region TSearchQueryBuilder
        /// <summary>
        /// Stateless string builders. Every method returns SQL text built by concatenation. Values
        /// are written into the text as literals and are not sent as parameters; the only escaping
        /// is that single quotes inside string values are doubled.
        /// </summary>
        protected static class TSearchQueryBuilder
        {
            #region private static string GetOperatorText(eSearchOperator searchOperator) 
            /// <summary>
            /// Maps an operator to the text placed between the column and the value. The callers
            /// put no space between those parts, so IS, IS NOT and LIKE carry their own spaces; for
            /// example [T].[F] + " LIKE " + '%x%'. NOT_LIKE returns the plain LIKE text because
            /// BuildWhereItem negates the whole condition afterwards. The two SOUNDS_LIKE forms
            /// return = and &lt;&gt;, because the caller adds the SOUNDEX calls around both sides.
            /// Any operator without a case falls back to =.
            /// </summary>
            private static string GetOperatorText(eSearchOperator searchOperator)
            {
                string op = "";
                switch(searchOperator)
                {
                    case eSearchOperator.IS:
                        op = " IS ";
                        break;

                    case eSearchOperator.NOT_IS:
                        op = " IS NOT ";
                        break;

                    case eSearchOperator.EQUALS:
                        op = "=";
                        break;

                    case eSearchOperator.NOT_EQUALS:
                        op = "<>";
                        break;

                    case eSearchOperator.LIKE:
                        op = " LIKE ";
                        break;

                    case eSearchOperator.NOT_LIKE:
                        op = " LIKE ";
                        break;

                    case eSearchOperator.SOUNDS_LIKE:
                        op = "=";
                        break;

                    case eSearchOperator.NOT_SOUNDS_LIKE:
                        op = "<>";
                        break;

                    case eSearchOperator.LESS_THAN:
                        op = "<";
                        break;

                    case eSearchOperator.MORE_THAN:
                        op = ">";
                        break;

                    case eSearchOperator.MORE_THAN_EQUAL_TO:
                        op = ">=";
                        break;

                    case eSearchOperator.LESS_THAN_EQUAL_TO:
                        op = "<=";
                        break;

                    case eSearchOperator.IN:
                        op = "IN";
                        break;

                    case eSearchOperator.HAS_CHANGED:
                        op = "Has Changed";
                        break;

                    case eSearchOperator.HAS_INCREASED:
                        op = "Has Increased";
                        break;

                    case eSearchOperator.HAS_DECREASED:
                        op = "Has Decreased";
                        break;

                    default:
                        op = "=";
                        break;
                }

                return op;
            }
            #endregion
            #region public static string BuildWhereItem(bool isText, string fieldName, object value, eSearchOperator searchOperator) 
            /// <summary>
            /// Shorthand used by BuildWhere, BuildVirtual and the builder's own nested calls. It
            /// passes no field descriptor, turns the date adjustment on and leaves the time-part
            /// flag off. As a result, a false Boolean built through this overload always matches
            /// NULL too, and a BETWEEN end date takes the AddHours path below.
            /// </summary>
            public static string BuildWhereItem(bool isText, string fieldName, object value, object value2, eSearchOperator searchOperator)
            {
                return BuildWhereItem(null, isText, fieldName, value, value2, searchOperator, true, false);
            }
            #endregion
            #region public static string BuildWhereItem(eSearchOperator searchOperator, bool isText, bool isDate, bool isNumber, string fieldName, object value, bool favourDatesRegardlessOfType) 
            /// <summary>
            /// Builds one condition for a field, an operator and a value. First the operator is
            /// normalised: equality with null becomes IS, equality on a text field becomes LIKE,
            /// and HAS becomes LIKE. Next, the IN, STAR, date-equality, date-adjustment and BETWEEN
            /// cases return early. The remaining scalar cases format the value according to its
            /// runtime type. The recursive flag lets a date operator be adjusted once and then
            /// rebuilt with recursive false, so the adjustment is never applied twice. Most results
            /// start and end with a space, and BuildWhere relies on that when it joins pieces with
            /// the bare AND or OR keyword.
            /// </summary>
            public static string BuildWhereItem(Garrora.Search.TFieldDescriptor fd, bool isText, string fieldName, object value, object value2, eSearchOperator searchOperator, bool recursive, bool beSensibleWithTheTimeParts = false)
            {
                // In SQL a comparison with = NULL never matches. So equality against a null value
                // becomes IS NULL and inequality becomes IS NOT NULL, and this happens before any
                // other step looks at the operator.
                if (searchOperator == eSearchOperator.EQUALS &&
                    value == null)
                {
                    searchOperator = eSearchOperator.IS;
                }
                else if (searchOperator == eSearchOperator.NOT_EQUALS &&
                         value == null)
                {
                    searchOperator = eSearchOperator.NOT_IS;
                }

                // IN and NOT IN accept two kinds of value. An int sequence is joined with commas.
                // A string is inserted exactly as it is, so it must already be a valid comma list
                // with any quoting done. An empty int sequence gives IN ('') so the statement
                // stays valid, and any other value type gives an empty list. Example: the ints 3,
                // 8 and 12 on [Job].[ID] give [Job].[ID] IN (3,8,12). Unlike the other results,
                // these returns have no surrounding brackets.
                if (searchOperator == eSearchOperator.IN)
                {
                    IEnumerable<int> ints = value as IEnumerable<int>;
                    if (ints != null)
                    {
                        return fieldName + " IN (" + (ints.Count() == 0 ? "''" : string.Join(",", ints)) + ")";
                    }
                    else
                    {
                        return fieldName + " IN (" + ((value is string) ? (string)value : "") + ")";
                    }
                }
                else if (searchOperator == eSearchOperator.NOT_IN)
                {
                    IEnumerable<int> val = value as IEnumerable<int>;
                    if (val != null)
                    {
                        return fieldName + " NOT IN (" + (val.Count() == 0 ? "''" : string.Join(",", val)) + ")";
                    }
                    else
                    {
                        return fieldName + "  NOT IN (" + ((value is string) ? (string)value : "") + ")";
                    }
                }
                else if (searchOperator == eSearchOperator.STAR)
                {
                    // STAR matches every row and ignores the value.
                    return " (1=1) ";
                }

                // Equality on a date means the whole day. The value is split into its midnight
                // start and its 23:59:59 end, and rebuilt as >= start AND <= end. Example: any
                // time on day D gives ( ([F]>=D 00:00:00) AND ([F]<=D 23:59:59) ). Both halves go
                // through the 5-argument overload, so they also pass through the adjustment steps
                // below, which leave these two values unchanged.
                if (searchOperator == eSearchOperator.EQUALS && value is DateTime)
                {
                    //handle tricky equals date ranges!

                    DateTime dtValMin = ((DateTime)value).Date;
                    DateTime dtValMax = new DateTime(dtValMin.Year, dtValMin.Month, dtValMin.Day, 23, 59, 59);
                    return " ("
                        + BuildWhereItem(isText, fieldName, dtValMin, null, eSearchOperator.MORE_THAN_EQUAL_TO)
                        + " AND "
                        + BuildWhereItem(isText, fieldName, dtValMax, null, eSearchOperator.LESS_THAN_EQUAL_TO)
                        + ") ";

                }

                // MORE_THAN and LESS_THAN_EQUAL_TO on a date compare against the last second of
                // that day. So > D means after all of day D, and <= D includes all of day D. The
                // value is moved to 23:59:59 and rebuilt once with recursive false, so this step
                // does not repeat. Example: <= day D 08:15 becomes <= day D 23:59:59.
                if (recursive)
                {
                    if(searchOperator == eSearchOperator.MORE_THAN || searchOperator == eSearchOperator.LESS_THAN_EQUAL_TO)
                    {
                        if(value is DateTime)
                        {
                            DateTime adjustedVal = (DateTime)value;
                            adjustedVal = adjustedVal.Date;
                            adjustedVal = adjustedVal.AddHours(23);
                            adjustedVal = adjustedVal.AddMinutes(59);
                            adjustedVal = adjustedVal.AddSeconds(59);
                            return BuildWhereItem(null, isText, fieldName, adjustedVal, null, searchOperator, false);
                        }
                    }
                }

                // LESS_THAN and MORE_THAN_EQUAL_TO on a date compare against midnight at the start
                // of that day. So < D excludes all of day D, and >= D includes all of it. Example:
                // >= day D 14:30 becomes >= day D 00:00:00.
                if (recursive)
                {
                    if (searchOperator == eSearchOperator.LESS_THAN || searchOperator == eSearchOperator.MORE_THAN_EQUAL_TO)
                    {
                        if (value is DateTime)
                        {
                            DateTime adjustedVal = ((DateTime) value).Date;
                            return BuildWhereItem(null, isText, fieldName, adjustedVal, null, searchOperator, false);
                        }
                    }
                }

                // BETWEEN is inclusive at both ends and needs value and value2 to be the same
                // type. Two ints or two decimals become >= value AND <= value2. Two dates are
                // widened to whole days. Any other pair, including an int with a decimal or a null
                // value2, returns an empty string and no condition. Example: ints 5 and 10 give (
                // ([F]>=5) AND ([F]<=10) ).
                if (searchOperator == eSearchOperator.BETWEEN)
                {
                    //handle tricky between inclusive date ranges!
                    if ((value is int && value2 is int) || (value is decimal && value2 is decimal))
                    {
                        return " ("
                        + BuildWhereItem(isText, fieldName, value, null, eSearchOperator.MORE_THAN_EQUAL_TO)
                        + " AND "
                        + BuildWhereItem(isText, fieldName, value2, null, eSearchOperator.LESS_THAN_EQUAL_TO)
                        + ") ";
                    }
                    
                    if (value is DateTime && value2 is DateTime)
                    {
                        DateTime dtValMin = (DateTime)value;
                        DateTime dtValMax = (DateTime)value2;
                        string sql = " (";
                        // The start is cut to midnight here. The >= adjustment step would produce
                        // the same value anyway.
                        sql += BuildWhereItem(isText, fieldName, dtValMin.Date, null, eSearchOperator.MORE_THAN_EQUAL_TO);
                        sql += " AND ";

                        // With beSensibleWithTheTimeParts set, the range ends at 23:59:59 on
                        // value2's own day. Without it, 23:59:59 is added to value2, and the <=
                        // step then moves the result to 23:59:59 on whatever day it lands on. So
                        // an end date at midnight on day D ends at day D 23:59:59. An end date of
                        // day D 10:00 first becomes day D+1 09:59:59 and then day D+1 23:59:59.
                        if (beSensibleWithTheTimeParts)
                        {
                            sql += BuildWhereItem(isText, fieldName, new DateTime(dtValMax.Year, dtValMax.Month, dtValMax.Day, 23, 59, 59), null, eSearchOperator.LESS_THAN_EQUAL_TO);
                        }
                        else
                        {
                            sql += BuildWhereItem(isText, fieldName, dtValMax.AddHours(23).AddMinutes(59).AddSeconds(59), null, eSearchOperator.LESS_THAN_EQUAL_TO);
                        }

                        sql += ") ";
                        return sql;
                    }
                    else
                    {
                        return "";
                    }                    
                }

                // Only fields whose spec type is (text) count as text here; (string) fields keep
                // an exact = and <>. For a text field, = becomes a contains match and <> becomes
                // its negation. Example: = smith on a (text) field becomes LIKE '%smith%'.
                if (isText && searchOperator == eSearchOperator.EQUALS)
                {
                    searchOperator = eSearchOperator.LIKE;
                }
                else if (isText && searchOperator == eSearchOperator.NOT_EQUALS)
                {
                    searchOperator = eSearchOperator.NOT_LIKE;
                }

                string r;
                string preOp = "";
                string postOp = "";

                // From this point HAS is handled exactly as LIKE, including the % wrapping below.
                if(searchOperator == eSearchOperator.HAS)
                {
                    searchOperator = eSearchOperator.LIKE;
                }

                // SOUNDEX is wrapped around both the column and the literal, giving
                // SOUNDEX([F])=SOUNDEX('Smyth'). Only string values get this wrapping, so
                // SOUNDS_LIKE with a non-string value turns into a plain = or <>.
                if (value is string)
                {
                    if (searchOperator == eSearchOperator.SOUNDS_LIKE || searchOperator == eSearchOperator.NOT_SOUNDS_LIKE)
                    {
                        preOp = "SOUNDEX(";
                        postOp = ")";
                    }
                }

                if (value is string)
                {
                    //search term  a single quote gets doubled up for db compat.
                    value = ((string)value).Replace("'", "''");

                    // A LIKE pattern that has no % is turned into a contains match. A value that
                    // already has a % is used as given, which is how callers pass their own
                    // delimited patterns such as %|12|%. Example: O'Neil becomes '%O''Neil%' once
                    // the quote has been doubled above.
                    if(searchOperator == eSearchOperator.LIKE || searchOperator == eSearchOperator.NOT_LIKE)
                    {
                        if(!((string)value).Contains("%"))
                        {
                            value = "%" + (string)value + "%";
                        }
                    }

                    // The result has the shape prefix, column, suffix, operator, prefix, quoted
                    // value, suffix. For example [Address].[Town] LIKE '%abc%', or
                    // SOUNDEX([Contact].[Surname])=SOUNDEX('Smith').
                    r = preOp + fieldName + postOp + GetOperatorText(searchOperator) + preOp + "'" + (string)value + "'" + postOp;
                }
                else if (value is int)
                {
                    // Ints and decimals are written without quotes, using ToString.
                    r = fieldName + GetOperatorText(searchOperator) + ((int)value).ToString();
                }
                else if (value is decimal)
                {
                    r = fieldName + GetOperatorText(searchOperator) + ((decimal)value).ToString();
                }
                else if (value is DateTime)
                {
                    // Dates are written by the current database's FormatDateAndTime, so the
                    // literal's format follows the configured database type.
                    r = fieldName + GetOperatorText(searchOperator) + TContext.Current.DbConfig.CurrDb.FormatDateAndTime((DateTime)value);
                }
                else if (value is Boolean)
                {
                    // True is compared with the database's own true literal, not with a C# value.
                    if ((Boolean)value)
                    {
                        r = fieldName + GetOperatorText(searchOperator) + TContext.Current.DbConfig.CurrDb.DatabaseTrue;
                    }
                    else
                    {
                        // A false test on a field described as bool? compares with false only. If
                        // there is no descriptor, which is the case for every call through the
                        // 5-argument overload, or if the type is not nullable, false also matches
                        // NULL: ( [F]=false or [F] IS NULL).
                        if(fd != null && fd.FieldType == typeof(bool?))
                        {
                            //The field we are looking at is a nullable bool, just look for false so as not to influence the results set with nulls when the the false is specified.
                            r = fieldName + GetOperatorText(searchOperator) + TContext.Current.DbConfig.CurrDb.DatabaseFalse;
                        }
                        else
                        {
                            r = "(" + fieldName + GetOperatorText(searchOperator) + TContext.Current.DbConfig.CurrDb.DatabaseFalse; //it could be that NULL is false so find NULL and FALSE
                            r += " or " + fieldName + " IS NULL)";
                        }
                        
                    }
                }
                else if (value == null)
                {
                    // This is reached for IS and IS NOT with a null value and gives, for example,
                    // [F] IS NULL. With any other operator the text is [F]=NULL or similar.
                    r = fieldName + GetOperatorText(searchOperator) + "NULL";
                }
                else
                {
                    // Any other runtime type, such as long, double or an enum, produces no
                    // condition text. The wrapping below then turns it into an empty pair of
                    // brackets.
                    r = "";
                }

                // NOT_LIKE was built with plain LIKE, so the whole condition is negated here: NOT
                // ([F] LIKE '%x%'). Every other result is wrapped in brackets with spaces on both
                // sides.
                if (searchOperator == eSearchOperator.NOT_LIKE)
                {
                    r = " NOT (" + r + ") ";
                }
                else
                {
                    r = " (" + r + ") ";
                }
                return r;
            }
            #endregion
            #region private static string GetLogicOperatorText(eSearchLogicOperator op) 
            /// <summary>
            /// Returns the bare keyword with no spaces around it. BuildWhere relies on each
            /// condition starting and ending with a space, as BuildWhereItem produces. Unknown
            /// values fall back to AND.
            /// </summary>
            public static string GetLogicOperatorText(eSearchLogicOperator op)
            {
                string opText;

                switch (op)
                {
                    case eSearchLogicOperator.AND:
                        opText = "AND";
                        break;
                    case eSearchLogicOperator.OR:
                        opText = "OR";
                        break;
                    default:
                        opText = "AND";
                        break;
                }

                return opText;
            }
            #endregion
            #region public static string BuildLeftJoin(string existingJoin, string rightTable, string onClause, bool first) 
            /// <summary>
            /// Adds one LEFT JOIN to the join text built so far. After the first join, the existing
            /// text is wrapped in brackets, so the chain nests to the left. Example: A, then B on
            /// x, then C on y gives (A LEFT JOIN B ON x) LEFT JOIN C ON y.
            /// </summary>
            public static string BuildLeftJoin(string existingJoin, string rightTable, string onClause, bool first)
            {
                if (first)
                {
                    return existingJoin + "\r\n LEFT JOIN " + rightTable + " ON " + onClause;
                }
                else
                {
                    return "(" + existingJoin + ")" + "\r\n LEFT JOIN " + rightTable + " ON " + onClause;
                }
            }
            #endregion
            #region public static string BuildInnerJoin(string existingJoin, string rightTable, string onClause, bool first) 
            /// <summary>
            /// Same as BuildLeftJoin but with INNER JOIN. Left and inner joins can be mixed in one
            /// chain, because each call brackets whatever text came before it.
            /// </summary>
            public static string BuildInnerJoin(string existingJoin, string rightTable, string onClause, bool first)
            {
                if (first)
                {
                    return existingJoin + "\r\n INNER JOIN " + rightTable + " ON " + onClause;
                }
                else
                {
                    return "(" + existingJoin + ")" + "\r\n INNER JOIN " + rightTable + " ON " + onClause;
                }
            }
            #endregion
            #region public class JoinTable 
            /// <summary>
            /// One entry in the join list: the table text and the join kind. AddJoinItem makes the
            /// table text a bracketed, filtered sub-select that includes its alias. BuildSQL pairs
            /// entry i of this list with ON clause i of a separate list.
            /// </summary>
            public class JoinTable
            {
                public enum eJoinType : int
                {
                    LEFT, INNER
                }

                public string TableName { get; set; }
                public eJoinType JoinType { get; set; }

                public JoinTable(string tableName, eJoinType joinType)
                {
                    this.TableName = tableName;
                    this.JoinType = joinType;
                }
            }
            #endregion
            #region public static string BuildSQL(string primaryTable, List<JoinTable> joinTables, List<string> joinOnClauses, string whereSQL) 
            /// <summary>
            /// Overload without explicit output columns, so the statement selects all columns.
            /// </summary>
            public static string BuildSQL(string primaryTable, List<JoinTable> joinTables, List<string> joinOnClauses, string whereSQL,
                string extraSelectFields,
                eSearchResultUniquenessMode uniquenessMode,
                out bool removeDupesManually)
            {
                return BuildSQL(primaryTable, joinTables, joinOnClauses, whereSQL,
                    extraSelectFields,
                    uniquenessMode,
                    out removeDupesManually, null);
            }

            /// <summary>
            /// Builds the final SELECT from the primary table, the joins, their ON clauses and the
            /// WHERE text. joinTables and joinOnClauses are parallel lists: entry i in each
            /// describes the same join. The ON list therefore needs at least as many entries as the
            /// join list, and a missing entry throws ArgumentOutOfRangeException. The uniqueness
            /// mode chooses one of three shapes: a nested ID IN query, SELECT DISTINCT, or a plain
            /// join whose repeated rows the caller must remove. The last case is reported through
            /// removeDupesManually.
            /// </summary>
            public static string BuildSQL(string primaryTable, List<JoinTable> joinTables, List<string> joinOnClauses, string whereSQL,
                string extraSelectFields,
                eSearchResultUniquenessMode uniquenessMode,
                out bool removeDupesManually, List<string> explicitSelectFields)
            {
                string selectFields = "*";                  ////To use like " SELECT <<ThisWeirdThing>> FROM "
                string selectFieldsExplicit = "*";          ////To use like " SELECT  FROM " where there is something specifying the output columns;

                // Explicit columns replace the * forms in two ways. selectFields gets bare
                // bracketed names, for the outer query that reads only the primary table.
                // selectFieldsExplicit qualifies each name with the primary table, for the joined
                // query, where a bare name could be ambiguous. Example: primary [Job] with fields
                // ID and Ref gives [ID],[Ref] and [Job].[ID],[Job].[Ref].
                if (explicitSelectFields != null)
                {
                    selectFields = "";
                    selectFieldsExplicit = "";
                    foreach (string sFields in explicitSelectFields)
                    {

                        selectFields += selectFields == "" ? "[" + sFields + "]" : ",[" + sFields + "]";
                        selectFieldsExplicit += selectFieldsExplicit == "" ? primaryTable + ".[" + sFields + "]" : "," + primaryTable + ".[" + sFields + "]";
                    }
                }

                // Only the final branch below sets this to true. The caller then drops rows whose
                // ID has already been seen.
                removeDupesManually = false;
                string join = primaryTable;
                bool first = true;

                // Joins are applied in list order, so earlier joins are nested deeper. An ON
                // clause may refer to any alias joined before it.
                for (int i = 0; i < joinTables.Count; i++)
                {
                    if (joinTables[i].JoinType == JoinTable.eJoinType.LEFT)
                    {
                        join = BuildLeftJoin(join, joinTables[i].TableName, joinOnClauses[i], first);
                    }
                    else if (joinTables[i].JoinType == JoinTable.eJoinType.INNER)
                    {
                        join = BuildInnerJoin(join, joinTables[i].TableName, joinOnClauses[i], first);
                    }

                    first = false;
                }

                string SQLStatement = "";
                // && binds tighter than ||, so this reads as (NestedQuery with no extra select
                // fields) or ForceNestedQuery. The nested form selects from the primary table
                // where ID is in a subquery over the joins, so rows multiplied by a one-to-many
                // join collapse back to one per primary row. Example: SELECT * FROM [Job] WHERE ID
                // IN (SELECT [Job].ID FROM ... WHERE ...). NestedQuery with extra fields cannot
                // use this form, because the outer query reads only the primary table. It falls
                // through to the manual branch at the end.
                if (uniquenessMode == eSearchResultUniquenessMode.NestedQuery && extraSelectFields == "" ||
                    uniquenessMode == eSearchResultUniquenessMode.ForceNestedQuery)
                {
                    if (whereSQL != "")
                    {
                        SQLStatement =
                           "SELECT " + selectFields +
                           " FROM " + primaryTable + " \r\nWHERE ID IN (\r\nSELECT " +
                           primaryTable + ".ID" + " FROM " + join + " \r\nWHERE " + whereSQL + ")";


                    }
                    else
                    {

                        SQLStatement =
                            "SELECT " + selectFields +
                            " FROM " + primaryTable + " \r\nWHERE ID IN (\r\nSELECT " +
                            primaryTable + ".ID" + " FROM " + join + ")";
                    }
                }
                else if (uniquenessMode == eSearchResultUniquenessMode.DISTINCT)
                {
                    // DISTINCT removes identical rows in the database. A primary row can still
                    // appear more than once if the extra fields differ between its joined rows.
                    // extraSelectFields is appended straight after primary.*, so it must begin
                    // with its own comma. Explicit select fields are not used in this mode.
                    if (whereSQL != "")
                    {
                        if (extraSelectFields != "")
                        {
                            SQLStatement =
                            "SELECT DISTINCT " + primaryTable + ".*" + extraSelectFields +
                            " FROM " + join + " \r\nWHERE " + whereSQL;
                        }
                        else
                        {
                            SQLStatement =
                            "SELECT DISTINCT " + primaryTable + ".*" +
                            " FROM " + join + " \r\nWHERE " + whereSQL;
                        }

                    }
                    else
                    {
                        if (extraSelectFields != "")
                        {
                            SQLStatement =
                            "SELECT DISTINCT " + primaryTable + ".*" + extraSelectFields +
                            " FROM " + join;
                        }
                        else
                        {
                            SQLStatement =
                            "SELECT DISTINCT " + primaryTable + ".*" +
                            " FROM " + join;
                        }

                    }
                }
                else
                {
                    // Any other mode, including RemoveDuplicateIDsAfterwards and NestedQuery with
                    // extra fields, selects directly from the join. Repeated primary rows are left
                    // for the caller to drop by ID.
                    removeDupesManually = true;

                    if (explicitSelectFields == null)
                    {

                        if (whereSQL != "")
                        {
                            if (extraSelectFields != "")
                            {
                                SQLStatement =
                                "SELECT" + primaryTable + ".*" + extraSelectFields +
                                " FROM " + join + " \r\nWHERE " + whereSQL;
                            }
                            else
                            {
                                SQLStatement =
                                "SELECT" + primaryTable + ".*" +
                                " FROM " + join + " \r\nWHERE " + whereSQL;
                            }

                        }
                        else
                        {
                            if (extraSelectFields != "")
                            {
                                SQLStatement =
                                "SELECT" + primaryTable + ".*" + extraSelectFields +
                                " FROM " + join;
                            }
                            else
                            {
                                SQLStatement =
                                "SELECT" + primaryTable + ".*" +
                                " FROM " + join;
                            }

                        }
                    }
                    else
                    {

                        // With explicit fields, the table-qualified list is used and
                        // extraSelectFields is not added.
                        if (whereSQL != "")
                        {
                            SQLStatement =
                            "SELECT" + selectFieldsExplicit +
                            " FROM " + join + " \r\nWHERE " + whereSQL;
                        }
                        else
                        {
                            SQLStatement =
                            "SELECT" + selectFieldsExplicit +
                            " FROM " + join;
                        }
                    }

                }

                return SQLStatement;

            }
            #endregion

        }
        #endregion

        #region TFieldDescriptor
        /// <summary>
        /// The parsed form of a pipe-separated field spec, built by GetFieldDescriptor. FQFieldName
        /// is the bracketed [alias].[field] reference written into WHERE text. FieldType decides
        /// how a false Boolean is matched. IsTEXT switches = and &lt;&gt; to LIKE matching.
        /// </summary>
        public class TFieldDescriptor
        {
            /// <summary>
            /// The spec string exactly as it was passed in.
            /// </summary>
            public string fieldSpec;
            public string FQFieldName;
            public string AliasedTableName;
            public string FieldName;
            public string DisplayName;
            public string DropDownSpec;
            public Type FieldType;
            /// <summary>
            /// Set only by the (text) type. A (string) spec leaves it false.
            /// </summary>
            public bool IsTEXT = false;
        }
        #endregion

        /// <summary>
        /// How BuildSQL stops a primary row from appearing more than once when joins multiply rows.
        /// NestedQuery uses an ID IN subquery unless extra select fields are needed.
        /// ForceNestedQuery always uses the subquery. DISTINCT removes duplicates in SQL. Any other
        /// value, such as RemoveDuplicateIDsAfterwards, leaves duplicates for the list method to
        /// drop after loading.
        /// </summary>
        public enum eSearchResultUniquenessMode : int
        {
            NestedQuery = 0,
            ForceNestedQuery,
            DISTINCT,
            RemoveDuplicateIDsAfterwards
        }

        /// <summary>
        /// Passed together with the SQL to GetSearchListSQL when the record type is TCompany or
        /// TProduct; other record types do not receive it. AddPreloadJoin and GetPreloadSelect are
        /// the matching hooks a subclass uses to add the joins and columns a preload needs.
        /// </summary>
        public enum ePreloadMode : int
        {
            NONE = 0,
            COMPANYSEARCH_Address,
            PRODUCT_Category,
        }

        public ePreloadMode PreloadMode = ePreloadMode.NONE;

        /// <summary>
        /// Record-state switches. _BuildSQL reads them through the virtual Include methods when it
        /// adds its filters; _GetViewList does not consult them. All three start false, so by
        /// default archived, deleted, draft and queued primary rows are excluded.
        /// </summary>
        private bool _includeDAD = false;
        private bool _includeQueued = false;
        private bool _includeArchived = false;


        public void SetIncludeDADFlag(bool includeDAD)
        {
            _includeDAD = includeDAD;
        }
        public void SetIncludeQueuedFlag(bool includeQueued)
        {
            _includeQueued = includeQueued;
        }
        public void SetIncludeArchivedFlag(bool includeArchived)
        {
            _includeArchived = includeArchived;
        }
        /// <summary>
        /// Passed to BuildWhereItem as beSensibleWithTheTimeParts for ordinary criteria, so a date
        /// BETWEEN ends at 23:59:59 on the end date's own day. It does not reach criteria built by
        /// BuildVirtual, the free-classification branch or the classification branches.
        /// </summary>
        public bool LeaveMyFuckingDatesAlone { get; set; }

        /// <summary>
        /// Adds the joins that one top-level criteria item needs. An implementation must add
        /// exactly one ON clause, in the same order, for each join it adds, because BuildSQL pairs
        /// the two lists by index.
        /// </summary>
        protected abstract void GetJoins(TSearchItem item, List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses);
        /// <summary>
        /// Used exactly as returned, in front of .[Archived], .[Deleted], .[Queued], .ID and .*, so
        /// it must be a table reference the database accepts as written.
        /// </summary>
        protected abstract string GetPrimaryTableName();
        /// <summary>
        /// The type whose static GetSearchListSQL method _GetList looks up by reflection.
        /// </summary>
        protected abstract Type GetTBaseType_For_GetList();
        /// <summary>
        /// The view type whose static GetSearchListSQL method _GetViewList looks up by reflection.
        /// </summary>
        protected abstract Type GetVBaseType_For_GetList();

        /// <summary>
        /// Tables whose joined rows keep their archived and deleted rows. AddJoinItem and
        /// AddINNERJoinItem compare the raw table name against this list. _GetViewList compares
        /// each name, in brackets, with the start of each join's text.
        /// </summary>
        protected abstract List<string> TablesShowingArchivedData();

        /// <summary>
        /// These are virtual so that a subclass can fix a record state whatever the setters were
        /// given.
        /// </summary>
        protected virtual bool IncludeDAD() { return this._includeDAD; }
        protected virtual bool IncludeQueued() { return this._includeQueued; }
        protected virtual bool IncludeArchived() { return this._includeArchived; }

        /// <summary>
        /// Joins added for every search, after the preload joins and before the per-item joins. The
        /// default adds none.
        /// </summary>
        protected virtual void GetForcedJoins(List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
        }

        /// <summary>
        /// Called first, so any preload join is the innermost table in the join chain after the
        /// primary table.
        /// </summary>
        protected virtual void AddPreloadJoin(List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
        }

        /// <summary>
        /// Extra columns that BuildSQL appends after primary.*. A non-empty value stops NestedQuery
        /// from using the nested ID IN form.
        /// </summary>
        protected virtual string GetPreloadSelect()
        {
            return "";
        }

        /// <summary>
        /// Reports whether any public field of t holds a spec that names the same [alias].[field]
        /// as the given spec. The display name, type and dropdown cells are ignored in the
        /// comparison. Each field is read with GetRawConstantValue, so every public field of t must
        /// be a constant, otherwise reflection throws InvalidOperationException. Example:
        /// Town|(string)|Address|Town matches a constant holding Town Name|(string)|Address|Town.
        /// </summary>
        protected bool IsFieldInClass(Type t, string field)
        {
            bool found = false;
            Garrora.Search.TFieldDescriptor fd = GetFieldDescriptor(field);

            foreach (MemberInfo mi in t.GetMembers())
            {
                if (mi.MemberType == MemberTypes.Field)
                {
                    Garrora.Search.TFieldDescriptor fdCheck = GetFieldDescriptor(t.GetField(mi.Name).GetRawConstantValue().ToString());

                    if (fd.FQFieldName == fdCheck.FQFieldName)
                    {
                        found = true;
                        break;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Short form: the alias defaults to the table name, there is no existence check, and the
        /// table is not treated as a view. The same defaults apply to the other short forms below.
        /// </summary>
        protected void AddJoinItem(List<TSearch.TSearchQueryBuilder.JoinTable> allJoins, 
            string prefix, string table)
        {
            AddJoinItem(allJoins, prefix, table, table, false, false);
        }

        protected bool AddJoinItem(List<TSearch.TSearchQueryBuilder.JoinTable> allJoins,
            string prefix, string table, bool checkExists)
        {
            return AddJoinItem(allJoins, prefix, table, table, checkExists, false);
        }

        protected void AddJoinItem(List<TSearch.TSearchQueryBuilder.JoinTable> allJoins, 
            string prefix, string table, string alias)
        {
            AddJoinItem(allJoins, prefix, table, alias, false, false);
        }

        /// <summary>
        /// Adds a LEFT join to a filtered sub-select of the table, aliased prefix plus alias, so
        /// criteria refer to it as [prefix+alias].[column]. Example: prefix _ADDRESS_ with table
        /// Address gives (SELECT * FROM [Address] WHERE ...) AS [_ADDRESS_Address]. Returns false
        /// and adds nothing when checkExists is set and a match already exists. A caller that gets
        /// false must also skip its ON clause, otherwise the join and ON lists fall out of step.
        /// </summary>
        protected bool AddJoinItem(List<TSearch.TSearchQueryBuilder.JoinTable> allJoins, 
            string prefix, string table, string alias, bool checkExists, bool isView = false)
        {
            bool ret = false;

            // The existence check looks for the prefix anywhere in an existing join's text, not
            // only in its alias. So a prefix that appears inside another join's table name or
            // WHERE text also counts as already present.
            if (!checkExists ||
                allJoins.Find(o => { return o.TableName.Contains(prefix); }) == null)
            {
                bool showArchived = false;

                // Tables listed by TablesShowingArchivedData keep their archived and deleted rows.
                // Draft and queued rows are removed from every table that is not a view.
                if(TablesShowingArchivedData().Contains(table))
                {
                    showArchived = true;
                }

                string where = string.Empty;
                // Views are joined without a WHERE. For tables, the {false} tokens stay in the
                // text until _BuildSQL passes the finished statement through Sql.Format.
                if (!isView)
                {
                    if (showArchived)
                    {
                        where = "WHERE ([__draft]={false} OR [__draft] IS NULL) AND ([Queued]={false} OR [Queued] IS NULL)";
                    }
                    else
                    {
                        where = "WHERE ([__draft]={false} OR [__draft] IS NULL) AND ([Archived]={false} OR [Archived] IS NULL) AND ([Deleted]={false} OR [Deleted] IS NULL) AND ([Queued]={false} OR [Queued] IS NULL)";
                    }
                }

                // Each state column may be false or NULL, so rows whose flags were never set still
                // join. Every join added here is LEFT, which keeps primary rows that have no
                // match.
                allJoins.Add(new TSearch.TSearchQueryBuilder.JoinTable("(SELECT * FROM [" + table + "] " + where +
                ") AS [" + prefix + alias + "]", TSearch.TSearchQueryBuilder.JoinTable.eJoinType.LEFT));
                  
                ret = true;
            }

            return ret;
        }

        protected void AddINNERJoinItem(List<TSearch.TSearchQueryBuilder.JoinTable> allJoins, 
            string prefix, string table)
        {
            AddINNERJoinItem(allJoins, prefix, table, table, false);
        }

        protected bool AddINNERJoinItem(List<TSearch.TSearchQueryBuilder.JoinTable> allJoins, 
            string prefix, string table, bool checkExists)
        {
            return AddINNERJoinItem(allJoins, prefix, table, table, checkExists);
        }

        protected void AddINNERJoinItem(List<TSearch.TSearchQueryBuilder.JoinTable> allJoins, 
            string prefix, string table, string alias)
        {
            AddINNERJoinItem(allJoins, prefix, table, alias, false);
        }

        /// <summary>
        /// INNER version of AddJoinItem. Primary rows without a matching row are dropped. The state
        /// filter is always applied, because this version has no view option.
        /// </summary>
        protected bool AddINNERJoinItem(List<TSearch.TSearchQueryBuilder.JoinTable> allJoins, 
            string prefix, string table, string alias, bool checkExists)
        {
            bool ret = false;

            if (!checkExists ||
                allJoins.Find(o => { return o.TableName.Contains(prefix); }) == null)
            {
                bool showArchived = false;

                if (TablesShowingArchivedData().Contains(table))
                {
                    showArchived = true;
                }

                string where;
                if (showArchived)
                {
                    where = "([__draft]={false} OR [__draft] IS NULL) AND ([Queued]={false} OR [Queued] IS NULL)";
                }
                else
                {
                    where = "([__draft]={false} OR [__draft] IS NULL) AND ([Archived]={false} OR [Archived] IS NULL) AND ([Deleted]={false} OR [Deleted] IS NULL) AND ([Queued]={false} OR [Queued] IS NULL)";
                }

                allJoins.Add(new TSearch.TSearchQueryBuilder.JoinTable("(SELECT * FROM [" + table + "] WHERE " + where +
                ") AS [" + prefix + alias + "]", TSearch.TSearchQueryBuilder.JoinTable.eJoinType.INNER));

                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Combines the conditions for one join into a single ON clause and appends it, so the ON
        /// list keeps one entry per join. Each condition is bracketed and joined to the next with
        /// AND. Example: [A].[ID]=[B].[AID] and [B].[X]=1 give (([A].[ID]=[B].[AID]) AND
        /// ([B].[X]=1)). With no arguments the clause is ().
        /// </summary>
        protected void AddOnClauses(List<string> allOnClauses, params string[] onClausesThisJoin)
        {
            bool first = true;
            string onClauses = "";

            for (int i = onClausesThisJoin.GetLowerBound(0); i <= onClausesThisJoin.GetUpperBound(0); i++)
            {
                if (first)
                {
                    onClauses = "(" + onClausesThisJoin[i] + ")";
                }
                else
                {
                    onClauses += " AND (" + onClausesThisJoin[i] + ")";
                }

                first = false;
            }

            allOnClauses.Add("(" + onClauses + ")");
        }

        public static Garrora.Search.TFieldDescriptor GetFieldDescriptor(string s)
        {
            //Format: Display name | type | table alias | name
            Garrora.Search.TFieldDescriptor fd = new Garrora.Search.TFieldDescriptor();
            fd.fieldSpec = s;

            int cellRef = 0;
            string cell = "";
            string FieldName = "";
            string Table = "";
            string DisplayName = "";
            string DataType = "";
            string DropDownSpec = "";

            for (int i = 0; i < s.Length; i++)
            {
                string c = s.Substring(i, 1);

                if (c == "|")
                {
                    switch (cellRef)
                    {
                        case 0:
                            DisplayName = cell;
                            break;
                        case 1:
                            DataType = cell;
                            break;
                        case 2:
                            Table = cell;
                            break;
                        case 3:
                            FieldName = cell;
                            break;
                        case 4:
                            DropDownSpec = cell;
                            break;

                        default:
                            FieldName = "?";
                            break;
                    }

                    cell = "";
                    cellRef++;
                }
                else
                {
                    cell += c;
                }
            }

            // A trailing | leaves this cell empty, so a spec ending in | parses the same as the
            // spec without it.
            if (cell.Length > 0)
            {
                switch (cellRef)
                {
                    case 0:
                        DisplayName = cell;
                        break;
                    case 1:
                        DataType = cell;
                        break;
                    case 2:
                        Table = cell;
                        break;
                    case 3:
                        FieldName = cell;
                        break;
                    case 4:
                        DropDownSpec = cell;
                        break;

                    default:
                        FieldName = "?";
                        break;
                }
            }

            fd.AliasedTableName = Table;
            fd.FieldName = FieldName;
            // Brackets are added around both parts, so the spec cells must hold the bare alias and
            // field name. A ***VIRTUAL marker in either cell ends up inside this bracketed name,
            // which is where BuildWhere and BuildVirtual look for it.
            fd.FQFieldName = "[" + Table + "].[" + FieldName + "]";
            fd.DisplayName = DisplayName;
            fd.DropDownSpec = DropDownSpec;

            // The type cell is lower-cased first, so matching ignores case. (boolean) is an alias
            // of (bool), and a missing or unknown type becomes string.
            DataType = DataType.ToLower();
            switch (DataType)
            {
                case "(int)":
                    fd.FieldType = typeof(int);
                    break;
                case "(int?)":
                    fd.FieldType = typeof(int?);
                    break;
                case "(bool)":
                    fd.FieldType = typeof(bool);
                    break;
                case "(bool?)":
                    fd.FieldType = typeof(bool?);
                    break;
                case "(boolean)":
                    fd.FieldType = typeof(bool);
                    break;
                case "(decimal)":
                    fd.FieldType = typeof(decimal);
                    break;
                case "(decimal?)":
                    fd.FieldType = typeof(decimal?);
                    break;
                case "(datetime)":
                    fd.FieldType = typeof(DateTime);
                    break;
                case "(string)":
                    fd.FieldType = typeof(string);
                    break;
                case "(text)":
                    fd.IsTEXT = true;
                    fd.FieldType = typeof(string);
                    break;

                default:
                    fd.FieldType = typeof(string);
                    break;
            }

            return fd;
        }

        /// <summary>
        /// Walks the criteria tree depth first and adds every item, leaf or group, to allItems. It
        /// returns true as soon as an item is already in the list, which means the same item
        /// appears twice somewhere in the tree. Contains uses the items' Equals, so the test is by
        /// reference unless the item types override Equals. The tree must have no cycles, which
        /// _BuildSQL checks first with CriteriaRecursive.
        /// </summary>
        protected bool RepeatedReferences(TSearchCriteriaGroup searchGroup, List<TSearchItem> allItems)
        {
            bool foundRepeat = false;

            foreach (TSearchItem sItem in searchGroup.Items)
            {
                if (allItems.Contains(sItem))
                {
                    foundRepeat = true;
                    break;
                }
                allItems.Add(sItem);

                if (sItem is TSearchCriteriaGroup)
                {
                    if (RepeatedReferences((TSearchCriteriaGroup)sItem, allItems))
                    {
                        foundRepeat = true;
                        break;
                    }
                }
            }

            return foundRepeat;
        }

        /// <summary>
        /// Detects a group that appears more than once among the descendants of searchGroup, which
        /// includes a group that contains itself. Only groups are tracked; leaves are skipped.
        /// Example: a root R whose items include R. On the first level R is added to the list; on
        /// the next level R is found there, so the result is true. A null group returns false.
        /// </summary>
        protected bool CriteriaRecursive(TSearchCriteriaGroup searchGroup, List<TSearchItem> allItems)
        {
            bool foundRecursion = false;

            if (searchGroup == null)
            {
                return false;
            }

            foreach (TSearchItem sItem in searchGroup.Items)
            {
                if (sItem is TSearchCriteriaGroup)
                {
                    if (allItems.Contains(sItem))
                    {
                        foundRecursion = true;
                        break;
                    }

                    allItems.Add(sItem);

                    if (sItem is TSearchCriteriaGroup)
                    {
                        foundRecursion = CriteriaRecursive((TSearchCriteriaGroup)sItem, allItems);

                        if (foundRecursion)
                        {
                            break;
                        }
                    }

                }
            }

            return foundRecursion;
        }

        /// <summary>
        /// True when the group is null, has no items, or contains a nested group at any depth that
        /// is empty. Leaves never count as empty. Example: AND(x, OR()) is empty because of the
        /// inner OR. _BuildSQL and _GetViewList turn a true result into an Empty search exception.
        /// </summary>
        protected bool CriteriaGroupEmpty(TSearchCriteriaGroup searchGroup)
        {
            if (searchGroup == null)
            {
                return true;
            }
            bool foundEmpty = (searchGroup.Items.Count == 0);

            if (!foundEmpty)
            {
                foreach (TSearchCriteriaGroup subItem in searchGroup.Items.OfType<TSearchCriteriaGroup>())
                {
                    foundEmpty = CriteriaGroupEmpty(subItem);

                    if(foundEmpty)
                    {
                        break;
                    }
                }
            }

            return foundEmpty;
        }

        /// <summary>
        /// True when any leaf at any depth uses MAGIC_ALL. The whole WHERE then becomes 1=1 and
        /// every other criterion in the tree is ignored, although GetJoins still runs for all the
        /// top-level items.
        /// </summary>
        private bool IsMagicAll(TSearchItem searchItem)
        {
            bool ret = false;

            if(searchItem is TSearchCriteriaGroup)
            {
                if(((TSearchCriteriaGroup)searchItem).Items.Any(IsMagicAll))
                {
                    ret = true;
                }
            }
            else if(searchItem is TSearchCriteriaItem && 
                ((TSearchCriteriaItem)searchItem).Operator == eSearchOperator.MAGIC_ALL)
            {
                ret = true;
            }

            return ret;
        }






        /// <summary>
        /// Wraps the WHERE text in brackets and ANDs on fixed conditions chosen by the runtime type
        /// of this search. The type tests run in order and only the first match applies, so a class
        /// that would also pass a later test, for example through inheritance, gets only the
        /// earlier conditions. Several conditions name joined aliases such as [_INVOICE_Invoice],
        /// so the matching subclass must add that join in GetJoins or GetForcedJoins. Only
        /// _BuildSQL calls this, so view lists get none of these conditions.
        /// </summary>
        private string AddExtraWhere(string s)
        {
            //used to add extra and clauses based upon the type of search class. mainly because each search class has a flavour of extra crap it needs adding.
            if (this is TJobEngineerSearch)
            {
                //takes the where sql passed in and wraps it in brackets and adds an extra where on the end forcing the foreign table etc from singleton.
                //this is to ensure the right foreign table is being used with some exceptions
                s = "(" + s + ") AND " + 
                $" ([EngineerPlanning].[ForeignTable]='{TJob.DatabaseTableName}') ";
            }
            else if(this is TInvoiceItemSearch)
            {
                // Template invoices are excluded, and a NULL IsTemplate counts as not a template.
                // The same shape is used below for quotes, contracts, jobs, sales orders,
                // invoices, service incidents and action lists.
                s = "(" + s + ") " +
                " AND ([_INVOICE_Invoice].[IsTemplate]={false} " +
                " OR [_INVOICE_Invoice].[IsTemplate] IS NULL) ";
            }
            else if(this is TQuoteItemSearch)
            {
                s = "(" + s + ") " +
                    " AND ([_QUOTE_Quote].[IsTemplate]={false} " +
                    " OR [_QUOTE_Quote].[IsTemplate] IS NULL) ";
            }
            else if(this is TCompanyAddressSearch || this is XCompanyAddressSearch)
            {
                // Keeps only the current version of each address, and only addresses whose
                // ForeignTable equals the company table name taken from
                // TCompany.DatabaseTableName.
                s = "(" + s + ") " +
                    " AND ([Address].[CurrentVersion]={true})" +
                    $" AND ([Address].[ForeignTable]='{TCompany.DatabaseTableName}') ";
            }
            else if(this is TSalesIncidentItemSearch)
            {
                // An enum inside an interpolated string is written as its member name, so the
                // column is compared with the name text, not the number.
                s = "(" + s + ") " +
                    $"AND ([IncidentItem].[IncidentType]='{TIncidentItem.eIncidentType.Sales}') ";
            }
            else if(this is TTechIncidentItemSearch)
            {
                s = "(" + s + ") " +
                    $"AND ([IncidentItem].[IncidentType]='{TIncidentItem.eIncidentType.Tech}') ";
            }
            else if(this is TContractVisitSearch)
            {
                // Requires a real contract, with an ID above zero, and excludes templates on both
                // the contract and the contract item.
                s = "(" + s + ") " +
                    " AND ([_CONTRACT_Contract].[ID]>0)" +
                    " AND ([_CONTRACT_Contract].[IsTemplate]={false}" +
                    " OR [_CONTRACT_Contract].[IsTemplate] IS NULL)" +
                    " AND ([ContractItem].[IsTemplate]={false}" +
                    " OR [ContractItem].[IsTemplate] IS NULL)";
            }
            else if(this is TJobSearch)
            {
                s = "(" + s + ") " +
                    " AND ([Job].[IsTemplate]={false}" +
                    " OR [Job].[IsTemplate] IS NULL)";


            }
            else if(this is TSalesOrderSearch)
            {
                s = "(" + s + ") " +
                    " AND ([SalesOrder].[IsTemplate]={false}" +
                    " OR [SalesOrder].[IsTemplate] IS NULL)";
            }
            else if(this is TQuoteSearch)
            {
                s = "(" + s + ") " +
                    " AND ([Quote].[IsTemplate]={false}" +
                    " OR [Quote].[IsTemplate] IS NULL)";
            }
            else if(this is TFGasSearch)
            {
                // Keeps only rows that found a job through the _JOB_Job join.
                s = "(" + s + ") " +
                    $" AND ([_JOB_Job].[ID] IS NOT NULL)";
            }
            else if(this is TInvoiceSearch)
            {
                s = "(" + s + ") " +
                    " AND ([Invoice].[IsTemplate]={false}" +
                    " OR [Invoice].[IsTemplate] IS NULL)";
            }
            else if(this is TServiceIncidentSearch)
            {
                s = "(" + s + ") " +
                    " AND ([ServiceIncident].[IsTemplate]={false}" +
                    " OR [ServiceIncident].[IsTemplate] IS NULL)";
            }
            else if(this is TStaffContactSearch)
            {
                // The owner company ID is read while the SQL is being built and written into it as
                // a literal.
                s = "(" + s + ") " +
                    $" AND ([_COMPANY_Company].[ID]={TOwnerCompany.GetID()})";
            }
            else if(this is RefrigerentAllocationSearchAdditionsOnly)
            {
                // The column names here and in several branches below are not qualified by a
                // table. They work only if no other joined table has a column with the same name;
                // otherwise the database rejects the statement as ambiguous.
                s = "(" + s + ") " +
                    " AND ([TransactionType] = 0)";
            }
            else if(this is TRateSearchPredefinedOnly)
            {
                s = "(" + s + ") " +
                    " AND ([IsPredefined] = {true})";
            }
            else if(this is TRateLinkSearchOnlyDefault)
            {
                s = "(" + s + ") " +
                    $" AND ([ForeignTable] = '__DEFAULT')";
            }
            else if(this is TProductLocationStockSearch)
            {
                s = "(" + s + ")  AND ([_PRODUCT_Product].[ID] > 0)";
            }
            else if(this is TActionListSearch)
            {
                s = "(" + s + ")  AND ([ActionList].[IsTemplate]={false} OR [ActionList].[IsTemplate] IS NULL)";
            }
            else if(this is TJobActionListSearch)
            {
                // ForeignTable is compared with the bracketed text [Job]; the Quote and Project
                // branches below do the same.
                s = "(" + s + ")  AND [ForeignTable] = '[Job]' AND ([ActionList].[IsTemplate]={false} OR [ActionList].[IsTemplate] IS NULL) AND ([_JOB_Job].[IsTemplate] IS NULL OR [_JOB_Job].[IsTemplate]={false})";
            }
            else if(this is TEquipmentActionListLinkSearch_Job)
            {
                s = "(" + s + ")  AND [ForeignTable] = '[Job]' AND ([EquipmentActionListLink].[IsTemplate]={false} OR [EquipmentActionListLink].[IsTemplate] IS NULL) AND ([_JOB_Job].[IsTemplate] IS NULL OR [_JOB_Job].[IsTemplate]={false})";
            }
            else if(this is TQuoteActionListSearch)
            {
                s = "(" + s + ")  AND [ForeignTable] = '[Quote]' AND ([ActionList].[IsTemplate]={false} OR [ActionList].[IsTemplate] IS NULL) AND ([_QUOTE_Quote].[IsTemplate] IS NULL OR [_QUOTE_Quote].[IsTemplate]={false})";
            }
            else if (this is TProjectActionListSearch)
            {
                s = "(" + s + ")  AND [ForeignTable] = '[Project]' AND ([ActionList].[IsTemplate]={false} OR [ActionList].[IsTemplate] IS NULL)";
            }
            else if (this is TServiceLevelAgreementSearchTicket)
            {
                // TServiceLevelAgreementSearchTicket is tested before
                // TServiceLevelAgreementSearch. So a ticket search that would also pass the later
                // test still gets the ticket filter.
                s = "(" + s + ")  AND [ForeignTable] = '[Ticket]'";
            }
            else if(this is TServiceLevelAgreementSearch)
            {
                s = "(" + s + ")  AND [ForeignTable] != '[Project]'";
            }
            else if (this is TServiceLevelAgreementProjectSearch)
            {
                s = "(" + s + ")  AND [ForeignTable] = '[Project]'";
            }

            return s;
        }


       /// <summary>
       /// The default uniqueness mode is the nested ID IN query.
       /// </summary>
       protected  List<TBase> _GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            return _GetList(searchCriteriaGroup, eSearchResultUniquenessMode.NestedQuery);
        }

        /// <summary>
        /// Enumerable.Cast throws InvalidCastException if the search returns a record that is not a
        /// T.
        /// </summary>
        public List<T> GetList<T>(TSearchCriteriaGroup searchCriteriaGroup) where T : TBase
        {
            return _GetList(searchCriteriaGroup).Cast<T>().ToList();
        }
        /// <summary>
        /// Wraps a single criterion in an AND group, so it goes through the same checks and the
        /// same building as a full tree.
        /// </summary>
        public List<T> GetList<T>(TSearchCriteriaItem searchCriteriaItem) where T : TBase
        {
            var group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            group.Items.Add(searchCriteriaItem);
            return GetList<T>(group);
        }


        /// <summary>
        /// Loads the jobs and projects returned by GetListInvalidCost and calls FixInvalidatedCost
        /// on each one. Both _GetList and _GetViewList call this first, so every search run through
        /// them does these two extra lookups before its own query. The X-list methods do not call
        /// it.
        /// </summary>
        private void FixInvalidData()
        {
            var invalidatedCostList = TJob.GetListInvalidCost();                
            foreach (TJob item in invalidatedCostList)
            {
                item.FixInvalidatedCost();
            }

            var invalidatedProjectCostList = TProject.GetListInvalidCost();
            foreach (TProject item in invalidatedProjectCostList)
            {
                item.FixInvalidatedCost();
            }

        }

        /// <summary>
        /// Validates the criteria tree, collects the joins, builds the WHERE and returns the
        /// formatted statement. It also supplies the inner ID query for the X lists. The steps run
        /// in a fixed order: the cycle check comes before the other tree walks, the joins are
        /// collected before BuildSQL needs them, and the record-state filters are added after
        /// AddExtraWhere so they sit outside its brackets. Throws SearchCriteraException when the
        /// tree is cyclic, empty or reuses an item.
        /// </summary>
        internal string _BuildSQL(TSearchCriteriaGroup searchCriteriaGroup, eSearchResultUniquenessMode uniquenessMode, out bool removeDupesManually, List<string> explicitFieldList)
        {
            //Pre-empty check!
            var list = new List<TSearchItem>();

            // Cycles are checked first, because CriteriaGroupEmpty and RepeatedReferences recurse
            // without a guard and would never return on a cyclic tree.
            if (CriteriaRecursive(searchCriteriaGroup, list))
            {
                throw new Core.Exceptions.SearchCriteraException(Core.eSearchCriteriaExceptionType.Recursed);
            }
            if (CriteriaGroupEmpty(searchCriteriaGroup))
            {
                throw new Core.Exceptions.SearchCriteraException(Core.eSearchCriteriaExceptionType.Empty);
            }

            // The cycle check filled the list with groups. It must be emptied here, or every group
            // would already count as repeated.
            list.Clear();

            if (RepeatedReferences(searchCriteriaGroup, list))
            {
                throw new Core.Exceptions.SearchCriteraException(Core.eSearchCriteriaExceptionType.Reused);
            }

            var joinTables = new List<TSearch.TSearchQueryBuilder.JoinTable>();
            var joinOnClauses = new List<string>();

            // Preload joins come first, then the forced joins, then one GetJoins call for each
            // top-level item, groups included. Joins for fields inside nested groups therefore
            // depend on GetJoins walking into those groups.
            AddPreloadJoin(joinTables, joinOnClauses);
            GetForcedJoins(joinTables, joinOnClauses);

            foreach (TSearchItem item in searchCriteriaGroup.Items)
            {
                GetJoins(item, joinTables, joinOnClauses);
            }

            string whereSQLString;

            // The trailing space after 1=1 matches the spacing the other WHERE text has.
            if (IsMagicAll(searchCriteriaGroup))
            {
                whereSQLString = "1=1 ";
            }
            else
            {
                whereSQLString = BuildWhere(searchCriteriaGroup.Items,
                searchCriteriaGroup.LogicOperator);
            }

            whereSQLString = AddExtraWhere(whereSQLString);

            //Add excluded data options to the where.
            bool needAnd = false;
            string addWhereString = "";

            // The flags produce these filters on the primary table. If neither DAD nor archived is
            // included, Archived, Deleted and __Draft must all be false. If queued is not
            // included, Queued must be false or NULL. If archived is included, Archived must be
            // true, so only archived rows are returned. With DAD alone, no archive, delete or
            // draft filter is added. The first filter uses = false with no IS NULL case, so rows
            // with NULL in those columns do not match it.
            if (IncludeDAD() == false  && IncludeArchived() == false)
            {
                //Exclude all "trouble" records by default
                addWhereString = "(" +
                    GetPrimaryTableName() + ".[Archived]=" + TContext.Current.DbConfig.CurrDb.DatabaseFalse
                    + " AND " +
                    GetPrimaryTableName() + ".[Deleted]=" + TContext.Current.DbConfig.CurrDb.DatabaseFalse
                    + " AND " +
                    GetPrimaryTableName() + ".[__Draft]=" + TContext.Current.DbConfig.CurrDb.DatabaseFalse
                    + ")";
                needAnd = true;
            }

            if(IncludeQueued() == false)
            {
                if(needAnd)
                {
                    addWhereString += " AND ";
                }
                //Despite being an Archived etc Flag, Queued is not filtered the same way as those flags.
                addWhereString += " (" +
                    GetPrimaryTableName() + ".[Queued]=" + TContext.Current.DbConfig.CurrDb.DatabaseFalse             
                    + " OR " +
                    GetPrimaryTableName() + ".[Queued] IS NULL)";
                needAnd = true;
               
            }

            if (IncludeArchived())
            {
                if (needAnd)
                {
                    addWhereString += " AND ";
                }
                addWhereString += " (" +
                    GetPrimaryTableName() + ".[Archived]=" + TContext.Current.DbConfig.CurrDb.DatabaseTrue + ")";                
            }

            // An empty WHERE is replaced by the filters alone, and an empty filter string leaves
            // the WHERE unchanged. The two are joined with AND, outside the brackets of the
            // criteria.
            if (whereSQLString == "")
            {
                whereSQLString = addWhereString;
            }
            else if (!string.IsNullOrEmpty(addWhereString))
            {
                whereSQLString = "(" + whereSQLString + ") AND " + addWhereString;
            }
                     

            // explicitFieldList is null for record lists and holds only ID when this statement is
            // the inner query of an X list.
            string sql = TSearchQueryBuilder.BuildSQL(GetPrimaryTableName(), joinTables, joinOnClauses, whereSQLString,
                GetPreloadSelect(), 
                uniquenessMode,
                out removeDupesManually,
                explicitFieldList);

            // Sql.Format runs on the whole statement, including the {false} and {true} tokens
            // written by the join and extra-where helpers.
            sql = Sql.Format(sql);
            return sql;
        }

        /// <summary>
        /// Builds the SELECT for the X readers. It takes the columns from the field lists over the
        /// given FROM text, keeps only primary IDs returned by an inner query, and orders by ID.
        /// The inner query is altInnerSql when no criteria group is given; otherwise it is
        /// _BuildSQL with only ID selected. The inner query's duplicate flag is thrown away,
        /// because an IN list ignores repeated values.
        /// </summary>
        private string GetXSQLText(List<XBase.FieldListContainer> fieldLists, TSearchCriteriaGroup searchCriteriaGroup,
            eSearchResultUniquenessMode uniquenessMode, string from, string primaryTableAlias, string altInnerSql)
        {

            StringBuilder selCols = new StringBuilder();
            // Running column position, written into each field's Ordinal. The readers receive the
            // same field list objects, so these ordinals go with them. ID columns take the first
            // positions: with two lists that each hold an ID, those get 0 and 1, and the first
            // other column gets 2.
            int sqlId = 0;
            foreach (var item in fieldLists)
            {//we can do two passes and place the ID records first so there is less to ship accross if the below sort below fails for some reason
                foreach (var itemName in item.FieldNames)
                {
                    if (itemName.FieldName == "ID")
                    {
                        itemName.Ordinal = sqlId++;
                        selCols.Append(selCols.Length == 0 ? itemName.QueryAsText : ",\r\n" + itemName.QueryAsText);
                    }
                }
            }
            //then we do our sorted preferred columns in order
            //sort    
            List<XBase.FieldListContainer> sortedColInfoSql = new List<XBase.FieldListContainer>(fieldLists);
            // Sorts a copy, so fieldLists keeps the caller's order. The comparison is b against a,
            // so higher ColumnSequenceSort values come first. List.Sort is not stable, so lists
            // with equal values may come out in either order.
            sortedColInfoSql.Sort(delegate (XBase.FieldListContainer a, XBase.FieldListContainer b)
            {
                return b.ColumnSequenceSort.CompareTo(a.ColumnSequenceSort);
            });
            foreach (var itemGrp in sortedColInfoSql)
            {
                foreach (var itemName in itemGrp.FieldNames)
                {
                    if (itemName.FieldName != "ID")
                    {
                        itemName.Ordinal = sqlId++;
                        selCols.Append(selCols.Length == 0 ? itemName.QueryAsText : ",\r\n" + itemName.QueryAsText);
                    }
                }
            }

            // For Access, the alias loses its brackets, is shortened with
            // GetAccessTruncatedFieldName, and gets its brackets back before it is used in the
            // WHERE and ORDER BY.
            if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                primaryTableAlias = primaryTableAlias.Replace("[", "").Replace("]", "");
                primaryTableAlias = "[" + XBase.GetAccessTruncatedFieldName(primaryTableAlias) + "]";
            }

            // The FROM text is used as given, so it must define primaryTableAlias and every table
            // the selected columns refer to.
            var query = "SELECT " + selCols + 
                        " \r\nFROM " + from + 
                        " \r\nWHERE " + primaryTableAlias + ".[ID] IN (\r\n" +
                        ((searchCriteriaGroup == null) ? altInnerSql : _BuildSQL(searchCriteriaGroup, uniquenessMode, out bool removeDupes, new List<string>() {"ID"})) +
                        ")\r\n ORDER BY " + primaryTableAlias + ".[ID]";

            // The query is passed through AddIsolationLevel only on SQL Server.
            if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer)
            {
                query = GarroraLib.AddIsolationLevel(query);
            }

            return query;
        }

        /// <summary>
        /// Builds the query, then creates a new T only to call its reader, which returns a new U
        /// collection. The field lists, with their ordinals now set, are passed on together with
        /// the other arguments.
        /// </summary>
        public U GetListXCollection<T,U>(TSearchCriteriaGroup searchCriteriaGroup,
            eSearchResultUniquenessMode uniquenessMode,
            string from, string primaryTableAlias, List<XBase.FieldListContainer> fieldLists,
            List<string> tableList, string altInnerSql, bool privateDataCacheUsed,
            List<string> requiredProperties)
            where T : XBase, new()
            where U : ICollection<T>, new()
        {

            var query = GetXSQLText(fieldLists, searchCriteriaGroup, uniquenessMode, from, primaryTableAlias, altInnerSql);

            var item = new T();
            return item.GetCollectionSQL<T, U>(query, fieldLists, primaryTableAlias, tableList, searchCriteriaGroup,
                privateDataCacheUsed, requiredProperties);

        }

        /// <summary>
        /// Uses the caller's item instead of a new one and passes an empty altInnerSql. A criteria
        /// group is therefore needed for the inner ID query to have any content.
        /// </summary>
        public XBindingList<T> GetListXBindingList<T>(T item, TSearchCriteriaGroup searchCriteriaGroup, 
                                                      eSearchResultUniquenessMode uniquenessMode, string from,
                                                      string primaryTableAlias, List<XBase.FieldListContainer> fieldLists,
                                                      List<string> tableList,  List<string> requiredProperties, bool privateDataCacheUsed,
                                                      int? timeoutSeconds = null)
            where T : XBase, new()
        {

            var query = GetXSQLText(fieldLists, searchCriteriaGroup, uniquenessMode, from, primaryTableAlias, "");

            return item.GetXBindingListSQL<T>(query, fieldLists, primaryTableAlias, tableList, 
                searchCriteriaGroup, requiredProperties, privateDataCacheUsed, timeoutSeconds);
        }



        /// <summary>
        /// The query is built on the calling thread before the BackgroundWorker is returned.
        /// Criteria errors from _BuildSQL are therefore thrown here, not inside the worker.
        /// </summary>
        public BackgroundWorker GetListXBindingList_ASync<T>(
            Func<XBase.XBindingList_ASyncResults<T>, int> ListBuildCompleteAction,
            Func<object, BackgroundWorker, int> StartWorkAction,
            T item, TSearchCriteriaGroup searchCriteriaGroup,
                                                         eSearchResultUniquenessMode uniquenessMode, string from,
                                                         string primaryTableAlias, List<XBase.FieldListContainer> fieldLists,
                                                         List<string> tableList, List<string> requiredProperties, bool privateDataCacheUsed,
                                                         int? timeoutSeconds,
            Dictionary<string, object> exData,
            Func<TSearchCriteriaGroup, List<string>, XBindingList<T>> customListBuilderAction)
            where T : XBase, new()
        {

            var query = GetXSQLText(fieldLists, searchCriteriaGroup, uniquenessMode, from, primaryTableAlias, "");

            return item.GetXBindingListSQL_ASync<T>(customListBuilderAction, ListBuildCompleteAction, StartWorkAction, query, fieldLists, primaryTableAlias, tableList,
                searchCriteriaGroup, requiredProperties, privateDataCacheUsed, timeoutSeconds, exData);
        }

        /// <summary>
        /// Returns the Hashtable built by GetHashtableSQL. altKeyProperty is passed on to it along
        /// with the query and the field lists.
        /// </summary>
        public Hashtable GetListXHashTable<T>(TSearchCriteriaGroup searchCriteriaGroup, 
            eSearchResultUniquenessMode uniquenessMode, string from,
            string primaryTableAlias, List<XBase.FieldListContainer> fieldLists, List<string> tableList,
            string altInnerSql,
            string altKeyProperty,
            bool privateDataCacheUsed,
            List<string> requiredProperties)
                where T : XBase, new()
        {

            var query = GetXSQLText(fieldLists, searchCriteriaGroup, uniquenessMode, from, primaryTableAlias, altInnerSql);

            var item = new T();
            return item.GetHashtableSQL<T>(query, fieldLists, primaryTableAlias, tableList, searchCriteriaGroup, altKeyProperty,
                privateDataCacheUsed,
                requiredProperties);
        }

        /// <summary>
        /// U must be an IDictionary keyed by int. The query and the reader call follow the same
        /// pattern as GetListXCollection.
        /// </summary>
        public U GetListXDictionary<T,U>(TSearchCriteriaGroup searchCriteriaGroup,
            eSearchResultUniquenessMode uniquenessMode,
            string from,
            string primaryTableAlias, List<XBase.FieldListContainer> fieldLists,
            List<string> tableList, string altInnerSql,
            bool privateDataCacheUsed,
            List<string> requiredProperties)
            where T : XBase, new()
            where U : IDictionary<int, T>, new()
        {

            var query = GetXSQLText(fieldLists, searchCriteriaGroup, uniquenessMode, from, primaryTableAlias, altInnerSql);

            var item = new T();
            return item.GetDictionarySQL<T, U>(query, fieldLists, primaryTableAlias, tableList, searchCriteriaGroup, 
                privateDataCacheUsed, requiredProperties);
        }


        /// <summary>
        /// Runs the search for record types. It builds the SQL, finds a static loader on the record
        /// type by reflection, invokes it, and returns the records as TBase, dropping repeated IDs
        /// when the SQL could not prevent them. The loader is found by name and exact parameter
        /// types. If none matches, an empty list is returned and the query is never run.
        /// </summary>
        protected List<TBase> _GetList(TSearchCriteriaGroup searchCriteriaGroup,
            eSearchResultUniquenessMode uniquenessMode)
        {
            FixInvalidData();

            bool removeDupesManually;
            string SQL = _BuildSQL(searchCriteriaGroup, uniquenessMode, out removeDupesManually, null);

            Type type = GetTBaseType_For_GetList();
            MethodInfo mi = null;

            // TProductLocationStockSearch is tested first, because that search uses a loader with
            // its own name whatever its record type is.
            if (this is TProductLocationStockSearch)
            {
                mi = type.GetMethod("GetSearchListSQL_ProductLocationStockSearch", new Type[] { typeof(string) });
            }
            else if (type == typeof(TCompany))
            {
                // The TCompany and TProduct loaders also take the preload mode. The TIncidentItem
                // loader takes a TIncident, which is passed as null below.
                mi = type.GetMethod("GetSearchListSQL", new Type[] { typeof(string), typeof(ePreloadMode) });
            }
            else if (type == typeof(TProduct))
            {
                mi = type.GetMethod("GetSearchListSQL", new Type[] { typeof(string), typeof(ePreloadMode) });
            }
            else if (type == typeof(TIncidentItem))
            {
                mi = type.GetMethod("GetSearchListSQL", new Type[] { typeof(string), typeof(TIncident) });
            }
            else
            {
                mi = type.GetMethod("GetSearchListSQL", new Type[] { typeof(string) });
            }

            List<TBase> baseObjList = new List<TBase>();
            List<TSuperBase> superObjList = null;

            if (mi != null)
            {
                try
                {
                    // Invoking with a null target calls a static method. The argument array must
                    // match the signature found above, branch for branch.
                    if (type == typeof(TCompany))
                    {
                        superObjList = (List<TSuperBase>)mi.Invoke(null, new object[] { SQL, this.PreloadMode});
                    }
                    else if (type == typeof(TProduct))
                    {
                        superObjList = (List<TSuperBase>)mi.Invoke(null, new object[] { SQL, this.PreloadMode});
                    }
                    else if (type == typeof(TIncidentItem))
                    {
                        superObjList = (List<TSuperBase>)mi.Invoke(null, new object[] { SQL, null });
                    }
                    else
                    {
                        superObjList = (List<TSuperBase>)mi.Invoke(null, new object[] { SQL });
                    }
                
                }
                catch(Exception ex)
                {
                    // Reflection wraps a loader's exception in TargetInvocationException, so the
                    // inner exception is thrown to expose the loader's own error. An exception
                    // without an inner one, such as a failed cast of the result to
                    // List<TSuperBase>, is not rethrown, and an empty list is returned.
                    if(ex.InnerException != null)
                    {
                        throw ex.InnerException;
                    }
                }
            }


            if (superObjList != null)
            {
                // Keeps the first record for each ID and drops the later ones. Each item is
                // compared with every record kept so far, so the work grows with the square of the
                // list length.
                if (removeDupesManually)
                {
                    List<TSuperBase> uniqueList = new List<TSuperBase>();

                    foreach (TSuperBase item in superObjList)
                    {
                        if (uniqueList.Find(o => { return ((TBase)o).ID == ((TBase)item).ID; }) == null)
                        {
                            uniqueList.Add(item);
                        }
                    }

                    superObjList.Clear();
                    superObjList = uniqueList;
                }

                baseObjList = superObjList.Cast<TBase>().ToList();
            }

            return baseObjList;
        }

        /// <summary>
        /// View-list counterpart of _GetList. It repeats the tree checks and the join collection,
        /// but builds the WHERE differently. AddExtraWhere is not applied. The include flags are
        /// ignored, so archived, deleted, draft and queued primary rows are always excluded. Each
        /// joined alias also gets its own state filter. The loader is GetSearchListSQL on the view
        /// type, and selectedData is passed only for VCompany.
        /// </summary>
        protected List<Garrora.Data.Views.VBase> _GetViewList(TSearchCriteriaGroup searchCriteriaGroup, object selectedData,
            eSearchResultUniquenessMode uniquenessMode)
        {
            FixInvalidData();

            var list = new List<TSearchItem>();
            
            if(CriteriaRecursive(searchCriteriaGroup, list))
            {
                throw new Core.Exceptions.SearchCriteraException(Core.eSearchCriteriaExceptionType.Recursed);
            }
            if(CriteriaGroupEmpty(searchCriteriaGroup))
            {
                throw new Core.Exceptions.SearchCriteraException(Core.eSearchCriteriaExceptionType.Empty);
            }
            
            list.Clear();
            
            if(RepeatedReferences(searchCriteriaGroup, list))
            {
                throw new Core.Exceptions.SearchCriteraException(Core.eSearchCriteriaExceptionType.Reused);
            }

            var joinTables = new List<TSearch.TSearchQueryBuilder.JoinTable>();
            var joinOnClauses = new List<string>();

            AddPreloadJoin(joinTables, joinOnClauses);

            GetForcedJoins(joinTables, joinOnClauses);

            foreach (TSearchItem item in searchCriteriaGroup.Items)
            {
                GetJoins(item, joinTables, joinOnClauses);
            }

            string whereSQLString;
            
            if(IsMagicAll(searchCriteriaGroup))
            {
                whereSQLString = "1=1 ";
            }
            else
            {
                whereSQLString = BuildWhere(searchCriteriaGroup.Items,
                searchCriteriaGroup.LogicOperator);
            }

            //Add excluded data options to the where.
            string addWhereString = "((" +
                GetPrimaryTableName() + ".[Archived]=" + TContext.Current.DbConfig.CurrDb.DatabaseFalse
                + ") AND (" +
                GetPrimaryTableName() + ".[Deleted]=" + TContext.Current.DbConfig.CurrDb.DatabaseFalse
                + ") AND (" +
                GetPrimaryTableName() + ".[__Draft]=" + TContext.Current.DbConfig.CurrDb.DatabaseFalse
                + ")";

            //Exclude all "trouble" records by default also includes JOINED to artificial tables to add another filter layer.

            addWhereString += " AND ((" + GetPrimaryTableName() + ".[Queued] IS NULL) OR (" +
                GetPrimaryTableName() + ".[Queued]=" + TContext.Current.DbConfig.CurrDb.DatabaseFalse + ")))";

            // Every join that is not excluded by TablesShowingArchivedData gets a filter. The
            // alias after the first AS is taken from the join text, and its Archived, __Draft,
            // Deleted and Queued columns must each be false or NULL. Example: (SELECT * FROM
            // [Address] WHERE ...) AS [_ADDRESS_Address] gives the alias [_ADDRESS_Address].
            foreach (var tbl in joinTables)
            {
                // The exclusion compares the start of the join text, ignoring case, with the table
                // name in brackets. Join text built by AddJoinItem starts with (SELECT, so this
                // test does not match those joins and the filter is added to them.
                if (!TablesShowingArchivedData().Any(showArchivedTable => tbl.TableName.ToLower().StartsWith("[" + showArchivedTable.ToLower() + "]")))
                {
                    // The AS test is done on the upper-cased text, so as and As count too. A join
                    // whose text has no AS gets no filter.
                    if (tbl.TableName.ToUpper().Contains(" AS "))
                    {
                        int pos = tbl.TableName.ToUpper().IndexOf(" AS ");
                        string tName = tbl.TableName.Substring(pos + 4, tbl.TableName.Length - (pos + 4));
                        tName = tName.Trim();
                        string whrItem = "(";
                        whrItem += "(" + tName + ".[Archived]=" + TContext.Current.DbConfig.CurrDb.DatabaseFalse + " OR " + tName + ".[Archived] IS NULL)";
                        whrItem += "AND (" + tName + ".[__Draft]=" + TContext.Current.DbConfig.CurrDb.DatabaseFalse + " OR " +
                                              tName + ".[__Draft] IS NULL)";
                        whrItem += "AND (" + tName + ".[Deleted]=" + TContext.Current.DbConfig.CurrDb.DatabaseFalse + " OR " +
                                              tName + ".[Deleted] IS NULL)";
                        whrItem +=  " AND ((" + tName + ".[Queued] IS NULL) OR (" + tName + ".[Queued]=" + TContext.Current.DbConfig.CurrDb.DatabaseFalse + "))";
                        whrItem += ")";

                        if (addWhereString == "")
                        {
                            addWhereString = whrItem;
                        }
                        else
                        {
                            addWhereString += " AND " + whrItem;
                        }
                    }
                }
            }


            if (whereSQLString == "")
            {
                whereSQLString = addWhereString;
            }
            else
            {
                whereSQLString = "(" + whereSQLString + ") AND " + addWhereString;
            }

            bool removeDupesManually;

            // No explicit fields are passed, so the outer query selects *.
            string SQL = TSearchQueryBuilder.BuildSQL(GetPrimaryTableName(), joinTables, joinOnClauses, whereSQLString,
                GetPreloadSelect(),
                uniquenessMode,
                out removeDupesManually);
            SQL = Sql.Format(SQL);

            Type type = GetVBaseType_For_GetList();
            MethodInfo mi = null;

            // The two-argument loader is used only when the view type is VCompany and selectedData
            // is an eData array. Otherwise the one-argument loader is used and selectedData is
            // ignored.
            if (type == typeof(Garrora.Data.Views.VCompany) && selectedData is Garrora.Data.Views.VCompany.eData[])
            {
                mi = type.GetMethod("GetSearchListSQL", new Type[] { typeof(string), typeof(Garrora.Data.Views.VCompany.eData[]) });
            }
            else
            {
                mi = type.GetMethod("GetSearchListSQL", new Type[] { typeof(string) });
            }

            List<Garrora.Data.Views.VBase> baseObjList = new List<Garrora.Data.Views.VBase>();

            // There is no try block here, so a loader exception reaches the caller still wrapped
            // in TargetInvocationException, and a missing loader returns an empty list.
            if (mi != null)
            {
                List<TSuperBase> superObjList = null;

                if(type == typeof(Garrora.Data.Views.VCompany) && selectedData is Garrora.Data.Views.VCompany.eData[])
                {
                    superObjList = (List<TSuperBase>)mi.Invoke(null, new object[] { SQL, (Garrora.Data.Views.VCompany.eData[])selectedData });
                }
                else
                {
                    superObjList = (List<TSuperBase>)mi.Invoke(null, new object[] { SQL});
                }


                if (superObjList != null)
                {
                    baseObjList = superObjList.Cast<Garrora.Data.Views.VBase>().ToList();

                    // Same rule as in _GetList: the first view row for each ID is kept and later
                    // ones are dropped.
                    if (removeDupesManually)
                    {
                        var uniqueVList = new List<Garrora.Data.Views.VBase>();

                        foreach (Garrora.Data.Views.VBase item in baseObjList)
                        {
                            if (uniqueVList.Find(o => { return o.ID == item.ID; }) == null)
                            {
                                uniqueVList.Add(item);
                            }
                        }

                        baseObjList.Clear();
                        baseObjList = uniqueVList;
                    }

                }
            }

            return baseObjList;
        }

        /// <summary>
        /// Turns a list of criteria into WHERE text. Items are joined with the group's AND or OR,
        /// and subgroups are handled by recursion inside brackets. Each leaf takes one of five
        /// paths, by operator and field: HAS_OTHER_THAN, HAS, a free classification, a ***VIRTUAL
        /// field, or the plain builder. Example: AND of two leaves gives " ([A]=1) AND ([B]=2) ",
        /// with the spaces coming from the builder's output. An empty list returns an empty string.
        /// </summary>
        public string BuildWhere(List<TSearchItem> items, eSearchLogicOperator logicOperator)
        {
            string whereSQLString = "";
            bool first = true;

            foreach (TSearchItem item in items)
            {
                if (!first)
                {
                    whereSQLString += TSearchQueryBuilder.GetLogicOperatorText(logicOperator);
                }

                if (item is TSearchCriteriaGroup)
                {
                    TSearchCriteriaGroup searchGroup = (TSearchCriteriaGroup)item;
                    whereSQLString += " (" + BuildWhere(searchGroup.Items, searchGroup.LogicOperator) + ") ";
                }
                else
                {
                    TSearchCriteriaItem cItem = (TSearchCriteriaItem)item;

                    Garrora.Search.TFieldDescriptor fd = GetFieldDescriptor(cItem.Field);
                    string fieldName = fd.FQFieldName;

                    // For company searches, a supplier account code criterion is redirected to the
                    // customer account code column when the configured accounts provider is the
                    // one named in this test.
                    if (this is TCompanySearch && fieldName == "[Company].[SupplierAccountCode]" && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
                    {
                        fieldName = "[Company].[CustomerAccountCode]";
                    }

                    // Both patterns look for an ID between | marks inside the column text, so
                    // %|5|% does not match |15|. HAS_OTHER_THAN needs the root classification's ID
                    // to be present and this value's own ID to be absent. Example: NOT ( [F] LIKE
                    // '%|7|%' ) AND ( [F] LIKE '%|2|%' ).
                    if (cItem.Operator == eSearchOperator.HAS_OTHER_THAN)
                    {
                        TClassification clf = new TClassification(cItem.ClassificationValueID, TClassification.eReadOptions.Any_USE_WITH_CARE);
                        if (clf != null)
                        {
                            whereSQLString += " (";
                            whereSQLString += TSearchQueryBuilder.BuildWhereItem(false, fieldName,
                                $"%|" + clf.ID.ToString() + "|%", null, eSearchOperator.NOT_LIKE);
                            whereSQLString += " AND ";
                            whereSQLString += TSearchQueryBuilder.BuildWhereItem(false, fieldName,
                                $"%|" + clf.RootClassification.ID.ToString() + "|%", null, eSearchOperator.LIKE);

                            whereSQLString += ") ";
                        }

                    }
                    else if (cItem.Operator == eSearchOperator.HAS)
                    {
                        // HAS builds its pattern from ClassificationValueID, not from Value. The
                        // pattern already contains %, so no further wrapping is added.
                        whereSQLString += TSearchQueryBuilder.BuildWhereItem(fd.IsTEXT, fieldName,
                            $"%|" + cItem.ClassificationValueID.ToString() + "|%", null, eSearchOperator.LIKE);
                    }
                    else if (cItem.FreeClassificationID > 0)
                    {
                        // A free classification adds a test that the aliased table's
                        // ClassificationID equals it, ANDed with the item's own condition. This
                        // path uses the short builder, so neither the descriptor nor the time-part
                        // flag reaches it.
                        whereSQLString += " (";
                        whereSQLString += TSearchQueryBuilder.BuildWhereItem(false, "[" + fd.AliasedTableName + "].[ClassificationID]", cItem.FreeClassificationID, null, eSearchOperator.EQUALS);
                        whereSQLString += " AND ";
                        whereSQLString += TSearchQueryBuilder.BuildWhereItem(false, fieldName, cItem.Value, cItem.Value2,
                            cItem.Operator);
                        whereSQLString += ") ";
                    }
                    else if (fieldName.Contains("***VIRTUAL"))
                    {
                        // The marker is searched for in the bracketed name, so it may sit in
                        // either the alias cell or the field cell of the spec.
                        BuildVirtual(fd, ref whereSQLString, cItem);
                    }
                    else
                    {
                        // The descriptor is passed so that nullable-bool fields get the false-only
                        // test. The time-part flag comes from this search's date property.
                        whereSQLString += TSearchQueryBuilder.BuildWhereItem(fd, fd.IsTEXT, fieldName, cItem.Value, cItem.Value2,
                            cItem.Operator, true, this.LeaveMyFuckingDatesAlone);
                    }
                }
                first = false;
            }

            return whereSQLString;
        }

        /// <summary>
        /// Expands a virtual field into conditions on real columns and appends them to s. The
        /// branch is chosen by which marker the bracketed field name contains, tested in order.
        /// Where one marker contains another, as ***VIRTUAL_CONTACT_COMPANY is contained in
        /// ***VIRTUAL_CONTACT_COMPANY_NAME, the longer marker must stay earlier. The column specs
        /// used here name join aliases such as _ADDRESS_Address, so the search's joins must provide
        /// them. A marker that matches no branch appends nothing.
        /// </summary>
        private void BuildVirtual(Garrora.Search.TFieldDescriptor fd, ref string s, TSearchCriteriaItem criteriaItem)
        {
            #region INOUT
            if (fd.FQFieldName.Contains("***VIRTUAL_DIRECTION"))
            {
                // Direction is read from the sign of the stock allocation quantity. A Value of IN
                // gives Quantity < 0. Anything else, including a value that is not a string, gives
                // Quantity > 0.
                s += " (";

                string inout = "";

                if (criteriaItem.Value is string)
                {
                    inout = (string)criteriaItem.Value;
                }

                //field = Quantity|(decimal)|StockAllocation|Quantity|

                Garrora.Search.TFieldDescriptor tfdq = GetFieldDescriptor("Quantity|(decimal)|StockAllocation|Quantity");

                if (inout == "IN")
                {
                    s += TSearchQueryBuilder.BuildWhereItem(tfdq.IsTEXT, tfdq.FQFieldName,
                        0, 0, eSearchOperator.LESS_THAN);
                }
                else
                {
                    s += TSearchQueryBuilder.BuildWhereItem(tfdq.IsTEXT, tfdq.FQFieldName,
                        0, 0, eSearchOperator.MORE_THAN);
                }
                s += ") ";
            }
            #endregion 
            #region * ADDRESS *
            else if (fd.FQFieldName.Contains("***VIRTUAL_WHOLEADDRESS"))
            {
                // Matches if any of the five address columns meets the item's operator and value.
                // These are (string) specs, so EQUALS is an exact match on a whole column, while
                // LIKE gives a contains search on each column.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdL1 = GetFieldDescriptor("Line 1|(string)|Address|Line1");
                Garrora.Search.TFieldDescriptor tfdL2 = GetFieldDescriptor("Line 2|(string)|Address|Line2");
                Garrora.Search.TFieldDescriptor tfdL3 = GetFieldDescriptor("Line 3|(string)|Address|Line3");
                Garrora.Search.TFieldDescriptor tfdTown = GetFieldDescriptor("Town|(string)|Address|Town");
                Garrora.Search.TFieldDescriptor tfdCounty = GetFieldDescriptor("County|(string)|Address|County");

                s += TSearchQueryBuilder.BuildWhereItem(tfdL1.IsTEXT, tfdL1.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdL2.IsTEXT, tfdL2.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdL3.IsTEXT, tfdL3.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdTown.IsTEXT, tfdTown.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdCounty.IsTEXT, tfdCounty.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * ADDRESS COMPANY *
            else if (fd.FQFieldName.Contains("***VIRTUAL_COMPANY_WHOLEADDRESS"))
            {
                // Same as the whole-address test, but on the joined _ADDRESS_Address alias and
                // with the postcode added.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdL1 = GetFieldDescriptor("Address Line 1|(string)|_ADDRESS_Address|Line1");
                Garrora.Search.TFieldDescriptor tfdL2 = GetFieldDescriptor("Address Line 2|(string)|_ADDRESS_Address|Line2");
                Garrora.Search.TFieldDescriptor tfdL3 = GetFieldDescriptor("Address Line 3|(string)|_ADDRESS_Address|Line3");
                Garrora.Search.TFieldDescriptor tfdTown = GetFieldDescriptor("Address Town|(string)|_ADDRESS_Address|Town");
                Garrora.Search.TFieldDescriptor tfdCounty = GetFieldDescriptor("Address County|(string)|_ADDRESS_Address|County");
                Garrora.Search.TFieldDescriptor tfdPc = GetFieldDescriptor("Address Postcode|(string)|_ADDRESS_Address|Postcode");

                s += TSearchQueryBuilder.BuildWhereItem(tfdL1.IsTEXT, tfdL1.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdL2.IsTEXT, tfdL2.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdL3.IsTEXT, tfdL3.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdTown.IsTEXT, tfdTown.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdCounty.IsTEXT, tfdCounty.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdPc.IsTEXT, tfdPc.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * ADDRESS SITE  *
            else if (fd.FQFieldName.Contains("***VIRTUAL_SITE_WHOLEADDRESS"))
            {
                // Like the company address test, but without the postcode.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdL1 = GetFieldDescriptor("Address Line 1|(string)|_ADDRESS_Address|Line1");
                Garrora.Search.TFieldDescriptor tfdL2 = GetFieldDescriptor("Address Line 2|(string)|_ADDRESS_Address|Line2");
                Garrora.Search.TFieldDescriptor tfdL3 = GetFieldDescriptor("Address Line 3|(string)|_ADDRESS_Address|Line3");
                Garrora.Search.TFieldDescriptor tfdTown = GetFieldDescriptor("Address Town|(string)|_ADDRESS_Address|Town");
                Garrora.Search.TFieldDescriptor tfdCounty = GetFieldDescriptor("Address County|(string)|_ADDRESS_Address|County");

                s += TSearchQueryBuilder.BuildWhereItem(tfdL1.IsTEXT, tfdL1.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdL2.IsTEXT, tfdL2.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdL3.IsTEXT, tfdL3.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdTown.IsTEXT, tfdTown.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdCounty.IsTEXT, tfdCounty.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * COMPANY NAME COMPANY *
            else if (fd.FQFieldName.Contains("***VIRTUAL_COMPANY_NAME"))
            {
                // Searches the name fields that suit each record. Company records are matched on
                // CompanyName; all others on first name, surname or salutation. The shape is
                // ((RecordType = COMPANY AND name test) OR (RecordType <> COMPANY AND (first OR
                // surname OR salutation))). In SQL a NULL RecordType satisfies neither = nor <>,
                // so such rows match neither half.
                s += " (";
                s += "(";
                Garrora.Search.TFieldDescriptor tfdRecType = GetFieldDescriptor("Record Type|(string)|Company|RecordType|COMPANY_RECORDTYPE_DROPDOWN");
                Garrora.Search.TFieldDescriptor tfdComName = GetFieldDescriptor("Company Name|(string)|Company|CompanyName");
                Garrora.Search.TFieldDescriptor tfdName = GetFieldDescriptor("Company First Name|(string)|Company|FirstName");
                Garrora.Search.TFieldDescriptor tfdSurname = GetFieldDescriptor("Company Surname|(string)|Company|Surname");
                Garrora.Search.TFieldDescriptor tfdSalutation = GetFieldDescriptor("Company Salutation|(string)|Company|Salutation");

                s += TSearchQueryBuilder.BuildWhereItem(tfdRecType.IsTEXT, tfdRecType.FQFieldName,
                        "COMPANY", "", eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdComName.IsTEXT, tfdComName.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);

                s += ") OR (";
                s += TSearchQueryBuilder.BuildWhereItem(tfdRecType.IsTEXT, tfdRecType.FQFieldName,
                        "COMPANY", "", eSearchOperator.NOT_EQUALS);
                s += " AND (";
                s += TSearchQueryBuilder.BuildWhereItem(tfdName.IsTEXT, tfdName.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdSurname.IsTEXT, tfdSurname.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdSalutation.IsTEXT, tfdSalutation.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += ")) ";

                s += ") ";
            }
            #endregion
            #region * CONTACT COMPANY COMPANY *
            else if (fd.FQFieldName.Contains("***VIRTUAL_CONTACT_COMPANY_NAME"))
            {
                s += " (";
                s += "(";
                // Same name test on the _COMPANY_Company alias. The RecordType spec says (bool),
                // but the value passed is a string, so BuildWhereItem's string path decides and
                // the spec type makes no difference.
                Garrora.Search.TFieldDescriptor tfdRecType = GetFieldDescriptor("RecordType|(bool)|_COMPANY_Company|RecordType");
                Garrora.Search.TFieldDescriptor tfdComName = GetFieldDescriptor("Company Name|(string)|_COMPANY_Company|CompanyName");
                Garrora.Search.TFieldDescriptor tfdName = GetFieldDescriptor("Company First Name|(string)|_COMPANY_Company|FirstName");
                Garrora.Search.TFieldDescriptor tfdSurname = GetFieldDescriptor("Company Surname|(string)|_COMPANY_Company|Surname");
                Garrora.Search.TFieldDescriptor tfdSalutation = GetFieldDescriptor("Company Salutation|(string)|_COMPANY_Company|Salutation");

                s += TSearchQueryBuilder.BuildWhereItem(tfdRecType.IsTEXT, tfdRecType.FQFieldName,
                        "COMPANY", "", eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdComName.IsTEXT, tfdComName.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);

                s += ") OR (";
                s += TSearchQueryBuilder.BuildWhereItem(tfdRecType.IsTEXT, tfdRecType.FQFieldName,
                        "COMPANY", "", eSearchOperator.NOT_EQUALS);
                s += " AND (";
                s += TSearchQueryBuilder.BuildWhereItem(tfdName.IsTEXT, tfdName.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdSurname.IsTEXT, tfdSurname.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdSalutation.IsTEXT, tfdSalutation.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += ")) ";

                s += ") ";
            }
            #endregion
            #region * SERVICE CONTRACT COMPANY COMPANY *
            else if (fd.FQFieldName.Contains("***VIRTUAL_CONTRACT_CUSTOMER_NAME"))
            {
                s += " (";
                s += "(";
                // Identical to the contact company name test; only the marker is different.
                Garrora.Search.TFieldDescriptor tfdRecType = GetFieldDescriptor("RecordType|(bool)|_COMPANY_Company|RecordType");
                Garrora.Search.TFieldDescriptor tfdComName = GetFieldDescriptor("Company Name|(string)|_COMPANY_Company|CompanyName");
                Garrora.Search.TFieldDescriptor tfdName = GetFieldDescriptor("Company First Name|(string)|_COMPANY_Company|FirstName");
                Garrora.Search.TFieldDescriptor tfdSurname = GetFieldDescriptor("Company Surname|(string)|_COMPANY_Company|Surname");
                Garrora.Search.TFieldDescriptor tfdSalutation = GetFieldDescriptor("Company Salutation|(string)|_COMPANY_Company|Salutation");

                s += TSearchQueryBuilder.BuildWhereItem(tfdRecType.IsTEXT, tfdRecType.FQFieldName,
                        "COMPANY", "", eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdComName.IsTEXT, tfdComName.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);

                s += ") OR (";
                s += TSearchQueryBuilder.BuildWhereItem(tfdRecType.IsTEXT, tfdRecType.FQFieldName,
                        "COMPANY", "", eSearchOperator.NOT_EQUALS);
                s += " AND (";
                s += TSearchQueryBuilder.BuildWhereItem(tfdName.IsTEXT, tfdName.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdSurname.IsTEXT, tfdSurname.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdSalutation.IsTEXT, tfdSalutation.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += ")) ";

                s += ") ";
            }
            #endregion
            #region * SALES ORDER COMPANY COMPANY *
            else if (fd.FQFieldName.Contains("***VIRTUAL_SALESORDER_CUSTOMER_NAME"))
            {
                s += " (";
                s += "(";
                // Identical to the contact company name test; only the marker is different.
                Garrora.Search.TFieldDescriptor tfdRecType = GetFieldDescriptor("RecordType|(bool)|_COMPANY_Company|RecordType");
                Garrora.Search.TFieldDescriptor tfdComName = GetFieldDescriptor("Company Name|(string)|_COMPANY_Company|CompanyName");
                Garrora.Search.TFieldDescriptor tfdName = GetFieldDescriptor("Company First Name|(string)|_COMPANY_Company|FirstName");
                Garrora.Search.TFieldDescriptor tfdSurname = GetFieldDescriptor("Company Surname|(string)|_COMPANY_Company|Surname");
                Garrora.Search.TFieldDescriptor tfdSalutation = GetFieldDescriptor("Company Salutation|(string)|_COMPANY_Company|Salutation");

                s += TSearchQueryBuilder.BuildWhereItem(tfdRecType.IsTEXT, tfdRecType.FQFieldName,
                        "COMPANY", "", eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdComName.IsTEXT, tfdComName.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);

                s += ") OR (";
                s += TSearchQueryBuilder.BuildWhereItem(tfdRecType.IsTEXT, tfdRecType.FQFieldName,
                        "COMPANY", "", eSearchOperator.NOT_EQUALS);
                s += " AND (";
                s += TSearchQueryBuilder.BuildWhereItem(tfdName.IsTEXT, tfdName.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdSurname.IsTEXT, tfdSurname.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdSalutation.IsTEXT, tfdSalutation.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += ")) ";

                s += ") ";
            }
            #endregion
            #region * SERVICE INCIDENT COMPANY COMPANY *
            else if (fd.FQFieldName.Contains("***VIRTUAL_SERVICEINCIDENT_CUSTOMER_NAME"))
            {
                s += " (";
                s += "(";
                // Identical to the contact company name test; only the marker is different.
                Garrora.Search.TFieldDescriptor tfdRecType = GetFieldDescriptor("RecordType|(bool)|_COMPANY_Company|RecordType");
                Garrora.Search.TFieldDescriptor tfdComName = GetFieldDescriptor("Company Name|(string)|_COMPANY_Company|CompanyName");
                Garrora.Search.TFieldDescriptor tfdName = GetFieldDescriptor("Company First Name|(string)|_COMPANY_Company|FirstName");
                Garrora.Search.TFieldDescriptor tfdSurname = GetFieldDescriptor("Company Surname|(string)|_COMPANY_Company|Surname");
                Garrora.Search.TFieldDescriptor tfdSalutation = GetFieldDescriptor("Company Salutation|(string)|_COMPANY_Company|Salutation");

                s += TSearchQueryBuilder.BuildWhereItem(tfdRecType.IsTEXT, tfdRecType.FQFieldName,
                        "COMPANY", "", eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdComName.IsTEXT, tfdComName.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);

                s += ") OR (";
                s += TSearchQueryBuilder.BuildWhereItem(tfdRecType.IsTEXT, tfdRecType.FQFieldName,
                        "COMPANY", "", eSearchOperator.NOT_EQUALS);
                s += " AND (";
                s += TSearchQueryBuilder.BuildWhereItem(tfdName.IsTEXT, tfdName.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdSurname.IsTEXT, tfdSurname.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdSalutation.IsTEXT, tfdSalutation.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += ")) ";

                s += ") ";
            }
            #endregion
            #region * SALES INCIDENT COMPANY COMPANY *
            else if (fd.FQFieldName.Contains("***VIRTUAL_SALESINCIDENT_CUSTOMER_NAME"))
            {
                s += " (";
                s += "(";
                // Identical to the contact company name test; only the marker is different.
                Garrora.Search.TFieldDescriptor tfdRecType = GetFieldDescriptor("RecordType|(bool)|_COMPANY_Company|RecordType");
                Garrora.Search.TFieldDescriptor tfdComName = GetFieldDescriptor("Company Name|(string)|_COMPANY_Company|CompanyName");
                Garrora.Search.TFieldDescriptor tfdName = GetFieldDescriptor("Company First Name|(string)|_COMPANY_Company|FirstName");
                Garrora.Search.TFieldDescriptor tfdSurname = GetFieldDescriptor("Company Surname|(string)|_COMPANY_Company|Surname");
                Garrora.Search.TFieldDescriptor tfdSalutation = GetFieldDescriptor("Company Salutation|(string)|_COMPANY_Company|Salutation");

                s += TSearchQueryBuilder.BuildWhereItem(tfdRecType.IsTEXT, tfdRecType.FQFieldName,
                        "COMPANY", "", eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdComName.IsTEXT, tfdComName.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);

                s += ") OR (";
                s += TSearchQueryBuilder.BuildWhereItem(tfdRecType.IsTEXT, tfdRecType.FQFieldName,
                        "COMPANY", "", eSearchOperator.NOT_EQUALS);
                s += " AND (";
                s += TSearchQueryBuilder.BuildWhereItem(tfdName.IsTEXT, tfdName.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdSurname.IsTEXT, tfdSurname.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdSalutation.IsTEXT, tfdSalutation.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += ")) ";

                s += ") ";
            }
            #endregion
            #region * CONTACT INDIVIDUAL NAME CONTACT *
            else if (fd.FQFieldName.Contains("***VIRTUAL_CONTACT_NAME"))
            {
                // Matches the full name, built in SQL as FirstName + ' ' + Surname, or either part
                // on its own. isText is false, so EQUALS is exact: Ann Lee matches the full name
                // and Ann matches the first name. On SQL Server, + with a NULL part gives NULL, so
                // the full-name test fails when a part is missing, while the single-part tests
                // still apply.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdForename = GetFieldDescriptor("Contact First Name|(string)|_CONTACT_Contact|FirstName");
                Garrora.Search.TFieldDescriptor tfdSurname = GetFieldDescriptor("Contact Surname|(string)|_CONTACT_Contact|Surname");
                s += TSearchQueryBuilder.BuildWhereItem(false, tfdForename.FQFieldName + "+' '+" + tfdSurname.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(false, tfdForename.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(false, tfdSurname.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += ") ";
            }
            #endregion
            #region * CONTACT SYNC INDIVIDUAL NAME CONTACT *
            else if (fd.FQFieldName.Contains("***VIRTUAL_CONTACTSYNC_CONTACT_NAME"))
            {
                // Same test as the contact name marker, on the same _CONTACT_Contact alias.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdForename = GetFieldDescriptor("Contact First Name|(string)|_CONTACT_Contact|FirstName");
                Garrora.Search.TFieldDescriptor tfdSurname = GetFieldDescriptor("Contact Surname|(string)|_CONTACT_Contact|Surname");
                s += TSearchQueryBuilder.BuildWhereItem(false, tfdForename.FQFieldName + "+' '+" + tfdSurname.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(false, tfdForename.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(false, tfdSurname.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += ") ";
            }
            #endregion
            #region * ADDRESS CONTACT ITEM TELEPHONE ADDRESS CONTACT *
            else if (fd.FQFieldName.Contains("***VIRTUAL_ADDRESSCONTACTITEM_TELEPHONE"))
            {
                // Contact item rows hold a type and a value. This requires the type to equal the
                // Telephone member name and the value to meet the operator. Value2 is not passed,
                // so a BETWEEN produces no value condition.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdType = GetFieldDescriptor("Contact Item Type|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|ContactType");
                Garrora.Search.TFieldDescriptor tfdValue = GetFieldDescriptor("Contact Item Value|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|Value");
                s += TSearchQueryBuilder.BuildWhereItem(tfdType.IsTEXT, tfdType.FQFieldName,
                        eContactMethod.Telephone.ToString(), null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdValue.IsTEXT, tfdValue.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * ADDRESS CONTACT ITEM EMAIL ADDRESS CONTACT*
            else if (fd.FQFieldName.Contains("***VIRTUAL_ADDRESSCONTACTITEM_EMAIL"))
            {
                // Same pattern with the Email member name as the type.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdType = GetFieldDescriptor("Contact Item Type|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|ContactType");
                Garrora.Search.TFieldDescriptor tfdValue = GetFieldDescriptor("Contact Item Value|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|Value");
                s += TSearchQueryBuilder.BuildWhereItem(tfdType.IsTEXT, tfdType.FQFieldName,
                        eContactMethod.Email.ToString(), null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdValue.IsTEXT, tfdValue.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * ADDRESS CONTACT ITEM MOBILE ADDRESS CONTACT *
            else if (fd.FQFieldName.Contains("***VIRTUAL_ADDRESSCONTACTITEM_MOBILE"))
            {
                // Same pattern with the Mobile member name as the type.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdType = GetFieldDescriptor("Contact Item Type|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|ContactType");
                Garrora.Search.TFieldDescriptor tfdValue = GetFieldDescriptor("Contact Item Value|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|Value");
                s += TSearchQueryBuilder.BuildWhereItem(tfdType.IsTEXT, tfdType.FQFieldName,
                        eContactMethod.Mobile.ToString(), null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdValue.IsTEXT, tfdValue.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * ADDRESS CONTACT ITEM FAX ADDRESS CONTACT *
            else if (fd.FQFieldName.Contains("***VIRTUAL_ADDRESSCONTACTITEM_FAX"))
            {
                // Same pattern with the Fax member name as the type.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdType = GetFieldDescriptor("Contact Item Type|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|ContactType");
                Garrora.Search.TFieldDescriptor tfdValue = GetFieldDescriptor("Contact Item Value|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|Value");
                s += TSearchQueryBuilder.BuildWhereItem(tfdType.IsTEXT, tfdType.FQFieldName,
                        eContactMethod.Fax.ToString(), null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdValue.IsTEXT, tfdValue.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * ADDRESS CONTACT ITEM WEB ADDRESS CONTACT *
            else if (fd.FQFieldName.Contains("***VIRTUAL_ADDRESSCONTACTITEM_WEB"))
            {
                // Same pattern with the URL member name as the type.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdType = GetFieldDescriptor("Contact Item Type|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|ContactType");
                Garrora.Search.TFieldDescriptor tfdValue = GetFieldDescriptor("Contact Item Value|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|Value");
                s += TSearchQueryBuilder.BuildWhereItem(tfdType.IsTEXT, tfdType.FQFieldName,
                        eContactMethod.URL.ToString(), null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdValue.IsTEXT, tfdValue.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * ADDRESS CONTACT ITEM TELEPHONE CONTACT CONTACT *
            else if (fd.FQFieldName.Contains("***VIRTUAL_CONTACTCONTACTITEM_TELEPHONE"))
            {
                // The same contact-item tests, but on the _COMPANYCONTACTCONTACTITEMS_ContactItem
                // alias instead of the address one; this branch uses the Telephone type.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdType = GetFieldDescriptor("Contact Item Type|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|ContactType");
                Garrora.Search.TFieldDescriptor tfdValue = GetFieldDescriptor("Contact Item Value|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|Value");
                s += TSearchQueryBuilder.BuildWhereItem(tfdType.IsTEXT, tfdType.FQFieldName,
                        eContactMethod.Telephone.ToString(), null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdValue.IsTEXT, tfdValue.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * ADDRESS CONTACT ITEM EMAIL CONTACT CONTACT *
            else if (fd.FQFieldName.Contains("***VIRTUAL_CONTACTCONTACTITEM_EMAIL"))
            {
                // Email type on the contact alias.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdType = GetFieldDescriptor("Contact Item Type|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|ContactType");
                Garrora.Search.TFieldDescriptor tfdValue = GetFieldDescriptor("Contact Item Value|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|Value");
                s += TSearchQueryBuilder.BuildWhereItem(tfdType.IsTEXT, tfdType.FQFieldName,
                        eContactMethod.Email.ToString(), null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdValue.IsTEXT, tfdValue.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * ADDRESS CONTACT ITEM MOBILE CONTACT CONTACT *
            else if (fd.FQFieldName.Contains("***VIRTUAL_CONTACTCONTACTITEM_MOBILE"))
            {
                // Mobile type on the contact alias.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdType = GetFieldDescriptor("Contact Item Type|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|ContactType");
                Garrora.Search.TFieldDescriptor tfdValue = GetFieldDescriptor("Contact Item Value|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|Value");
                s += TSearchQueryBuilder.BuildWhereItem(tfdType.IsTEXT, tfdType.FQFieldName,
                        eContactMethod.Mobile.ToString(), null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdValue.IsTEXT, tfdValue.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * ADDRESS CONTACT ITEM FAX CONTACT CONTACT *
            else if (fd.FQFieldName.Contains("***VIRTUAL_CONTACTCONTACTITEM_FAX"))
            {
                // Fax type on the contact alias.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdType = GetFieldDescriptor("Contact Item Type|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|ContactType");
                Garrora.Search.TFieldDescriptor tfdValue = GetFieldDescriptor("Contact Item Value|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|Value");
                s += TSearchQueryBuilder.BuildWhereItem(tfdType.IsTEXT, tfdType.FQFieldName,
                        eContactMethod.Fax.ToString(), null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdValue.IsTEXT, tfdValue.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * ADDRESS CONTACT ITEM WEB CONTACT CONTACT *
            else if (fd.FQFieldName.Contains("***VIRTUAL_CONTACTCONTACTITEM_WEB"))
            {
                // URL type on the contact alias.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdType = GetFieldDescriptor("Contact Item Type|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|ContactType");
                Garrora.Search.TFieldDescriptor tfdValue = GetFieldDescriptor("Contact Item Value|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|Value");
                s += TSearchQueryBuilder.BuildWhereItem(tfdType.IsTEXT, tfdType.FQFieldName,
                        eContactMethod.URL.ToString(), null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdValue.IsTEXT, tfdValue.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * ADDRESS COMPANYID ADDRESS *
            else if (fd.FQFieldName.Contains("***VIRTUAL_ADDRESS_COMPANYID"))
            {
                // Matches addresses owned by a company: ForeignTable must name the company table
                // and ForeignID must meet the item's operator and value.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdForeignTable = GetFieldDescriptor("ForeignTable|(string)|Address|ForeignTable");
                Garrora.Search.TFieldDescriptor tfdForeignID = GetFieldDescriptor("ForeignID|(int)|Address|ForeignID");
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        TCompany.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignID.IsTEXT, tfdForeignID.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * EQUIPMENT COMPANY ADDRESS *
            else if (fd.FQFieldName.Contains("***VIRTUAL_EQUIPMENT_COMPANY"))
            {
                // Same owner test, on the joined _ADDRESS_Address alias.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdForeignTable = GetFieldDescriptor("ForeignTable|(string)|_ADDRESS_Address|ForeignTable");
                Garrora.Search.TFieldDescriptor tfdForeignID = GetFieldDescriptor("ForeignID|(int)|_ADDRESS_Address|ForeignID");
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        TCompany.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignID.IsTEXT, tfdForeignID.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * FGAS ORIGIN OR DESTINATION  *
            else if (fd.FQFieldName.Contains("***VIRTUAL_FGAS_ORIGIN_OR_DESTINATION_CYLINDER"))
            {
                // Matches a refrigerant allocation whose origin or destination is the given
                // cylinder: (OriginTable = cylinder table AND OriginID op v) OR (DestinationTable
                // = cylinder table AND DestinationID op v).
                s += " (";

                s += " (";
                Garrora.Search.TFieldDescriptor tfdForeignTable = GetFieldDescriptor("Type (to)|(string)|RefrigerantAllocation|OriginTable|FGAS_ORIGIN_TYPE_DROPDOWN");
                Garrora.Search.TFieldDescriptor tfdForeignID = GetFieldDescriptor("OriginID|(int)|RefrigerantAllocation|OriginID");
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        TCylinder.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignID.IsTEXT, tfdForeignID.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);
                s += ") ";
                s += " OR ";
                s += " (";
                tfdForeignTable = GetFieldDescriptor("Type (from)|(string)|RefrigerantAllocation|DestinationTable|FGAS_DESTINATION_TYPE_DROPDOWN");
                tfdForeignID = GetFieldDescriptor("DestinationID|(int)|RefrigerantAllocation|DestinationID");
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        TCylinder.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignID.IsTEXT, tfdForeignID.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);
                s += ") ";

                s += ") ";
            }
            #endregion
            #region *FGAS ORIGIN OR DESTINATION REFRIGERATION SYSTEM  *
            else if (fd.FQFieldName.Contains("***VIRTUAL_FGAS_ORIGIN_OR_DESTINATION_SYSTEM"))
            {
                // Same two-sided test, with the refrigeration system table.
                s += " (";

                s += " (";
                Garrora.Search.TFieldDescriptor tfdForeignTable = GetFieldDescriptor("Type (to)|(string)|RefrigerantAllocation|OriginTable|FGAS_ORIGIN_TYPE_DROPDOWN");
                Garrora.Search.TFieldDescriptor tfdForeignID = GetFieldDescriptor("OriginID|(int)|RefrigerantAllocation|OriginID");
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        TRefrigerentSystem.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignID.IsTEXT, tfdForeignID.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);
                s += ") ";
                s += " OR ";
                s += " (";
                tfdForeignTable = GetFieldDescriptor("Type (from)|(string)|RefrigerantAllocation|DestinationTable|FGAS_DESTINATION_TYPE_DROPDOWN");
                tfdForeignID = GetFieldDescriptor("DestinationID|(int)|RefrigerantAllocation|DestinationID");
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        TRefrigerentSystem.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignID.IsTEXT, tfdForeignID.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);
                s += ") ";

                s += ") ";
            }
            #endregion
            #region * FGAS ORIGIN OR DESTINATION SUPPLIER  *
            else if (fd.FQFieldName.Contains("***VIRTUAL_FGAS_ORIGIN_OR_DESTINATION_SUPPLIER"))
            {
                // Same two-sided test, with the company table.
                s += " (";

                s += " (";
                Garrora.Search.TFieldDescriptor tfdForeignTable = GetFieldDescriptor("Type (to)|(string)|RefrigerantAllocation|OriginTable|FGAS_ORIGIN_TYPE_DROPDOWN");
                Garrora.Search.TFieldDescriptor tfdForeignID = GetFieldDescriptor("OriginID|(int)|RefrigerantAllocation|OriginID");
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        TCompany.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignID.IsTEXT, tfdForeignID.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);
                s += ") ";
                s += " OR ";
                s += " (";
                tfdForeignTable = GetFieldDescriptor("Type (from)|(string)|RefrigerantAllocation|DestinationTable|FGAS_DESTINATION_TYPE_DROPDOWN");
                tfdForeignID = GetFieldDescriptor("DestinationID|(int)|RefrigerantAllocation|DestinationID");
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        TCompany.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignID.IsTEXT, tfdForeignID.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);
                s += ") ";

                s += ") ";
            }
            #endregion
            #region * FGAS ORIGIN OR DESTINATION BOTH *
            else if (fd.FQFieldName.Contains("***VIRTUAL_FGAS_ORIGIN_CYLINDER") ||
                     fd.FQFieldName.Contains("***VIRTUAL_FGAS_ORIGIN_SUPPLIER") ||
                     fd.FQFieldName.Contains("***VIRTUAL_FGAS_ORIGIN_SYSTEM") ||
                     fd.FQFieldName.Contains("***VIRTUAL_FGAS_DESTINATION_CYLINDER") ||
                     fd.FQFieldName.Contains("***VIRTUAL_FGAS_DESTINATION_SUPPLIER") ||
                     fd.FQFieldName.Contains("***VIRTUAL_FGAS_DESTINATION_SYSTEM"))
            {
                // One-sided version of the tests above. ORIGIN markers test the origin columns and
                // DESTINATION markers the destination columns. The last word of the marker picks
                // the table: SUPPLIER gives the company table, SYSTEM the refrigeration system
                // table, and anything else the cylinder table.
                bool forceOrigin = (fd.FQFieldName.Contains("***VIRTUAL_FGAS_ORIGIN_CYLINDER") ||
                                    fd.FQFieldName.Contains("***VIRTUAL_FGAS_ORIGIN_SUPPLIER") ||
                                    fd.FQFieldName.Contains("***VIRTUAL_FGAS_ORIGIN_SYSTEM"));
                string table = "";

                if (fd.FQFieldName.Contains("***VIRTUAL_FGAS_ORIGIN_SUPPLIER") ||
                    fd.FQFieldName.Contains("***VIRTUAL_FGAS_DESTINATION_SUPPLIER"))
                {
                    table = TCompany.DatabaseTableName;
                }
                else if (fd.FQFieldName.Contains("***VIRTUAL_FGAS_ORIGIN_SYSTEM") ||
                                                 fd.FQFieldName.Contains("***VIRTUAL_FGAS_DESTINATION_SYSTEM"))
                {
                    table = TRefrigerentSystem.DatabaseTableName;
                }
                else
                {
                    table = TCylinder.DatabaseTableName;
                }

                s += " (";

                Garrora.Search.TFieldDescriptor tfdI;

                if (forceOrigin)
                {
                    tfdI = GetFieldDescriptor("Type (to)|(string)|RefrigerantAllocation|OriginTable|FGAS_ORIGIN_TYPE_DROPDOWN");
                }
                else
                {
                    tfdI = GetFieldDescriptor("Type (from)|(string)|RefrigerantAllocation|DestinationTable|FGAS_DESTINATION_TYPE_DROPDOWN");
                }
                s += TSearchQueryBuilder.BuildWhereItem(tfdI.IsTEXT, tfdI.FQFieldName,
                        table, null, eSearchOperator.EQUALS);

                s += " AND ";

                if (forceOrigin)
                {
                    tfdI = GetFieldDescriptor("OriginID|(int)|RefrigerantAllocation|OriginID");
                }
                else
                {
                    tfdI = GetFieldDescriptor("DestinationID|(int)|RefrigerantAllocation|DestinationID");
                }

                s += TSearchQueryBuilder.BuildWhereItem(tfdI.IsTEXT, tfdI.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * REFRIGERATION SYSTEM LOCATION ID REFRIGERATION SYSTEM
            else if (fd.FQFieldName.Contains("***VIRTUAL_REFRIGERANTSYSTEM_LOCATION_ID"))
            {
                // The origin side uses the _ORIGINREFRIGERANTSYSTEM_RefrigerationSystem alias and
                // the destination side _DESTREFRIGERANTSYSTEM_RefrigerationSystem. Each side also
                // requires its table column to name the refrigeration system table. The location
                // ID is always compared with =, whatever the item's operator is.
                s += " (";

                s += " (";
                Garrora.Search.TFieldDescriptor tfdForeignTable = GetFieldDescriptor("LocationAddressID|(int)|_ORIGINREFRIGERANTSYSTEM_RefrigerationSystem|LocationAddressID");
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        criteriaItem.Value, null, eSearchOperator.EQUALS);
                s += " AND ";
                tfdForeignTable = GetFieldDescriptor("Type (to)|(string)|RefrigerantAllocation|OriginTable|FGAS_ORIGIN_TYPE_DROPDOWN");                
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        TRefrigerentSystem.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += ") ";
                s += " OR ";
                s += " (";
                tfdForeignTable = GetFieldDescriptor("LocationAddressID|(int)|_DESTREFRIGERANTSYSTEM_RefrigerationSystem|LocationAddressID");
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        criteriaItem.Value, null, eSearchOperator.EQUALS);
                s += " AND ";
                tfdForeignTable = GetFieldDescriptor("Type (from)|(string)|RefrigerantAllocation|DestinationTable|FGAS_DESTINATION_TYPE_DROPDOWN");
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        TRefrigerentSystem.DatabaseTableName, null, eSearchOperator.EQUALS);              
                s += ") ";

                s += ") ";
            }
            #endregion
            #region * REFRIGERATION SYSTEM COMPANY  REFRIGERATION SYSTEM
            else if (fd.FQFieldName.Contains("***VIRTUAL_REFRIGERANTSYSTEM_COMPANY_ID"))
            {
                // Same as the location test, but on CompanyID, and also always with =.
                s += " (";

                s += " (";
                Garrora.Search.TFieldDescriptor tfdForeignTable = GetFieldDescriptor("CompanyID|(int)|_ORIGINREFRIGERANTSYSTEM_RefrigerationSystem|CompanyID");
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        criteriaItem.Value, null, eSearchOperator.EQUALS);
                s += " AND ";
                tfdForeignTable = GetFieldDescriptor("Type (to)|(string)|RefrigerantAllocation|OriginTable|FGAS_ORIGIN_TYPE_DROPDOWN");
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        TRefrigerentSystem.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += ") ";
                s += " OR ";
                s += " (";
                tfdForeignTable = GetFieldDescriptor("CompanyID|(int)|_DESTREFRIGERANTSYSTEM_RefrigerationSystem|CompanyID");
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        criteriaItem.Value, null, eSearchOperator.EQUALS);
                s += " AND ";
                tfdForeignTable = GetFieldDescriptor("Type (from)|(string)|RefrigerantAllocation|DestinationTable|FGAS_DESTINATION_TYPE_DROPDOWN");
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        TRefrigerentSystem.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += ") ";

                s += ") ";
            }
            #endregion
            #region * LOCATION VEHICLE ALLOCATION *
            else if (fd.FQFieldName.Contains("***VIRTUAL_FGAS_LOCATION_VEHICLE"))
            {
                // Allocations located on a vehicle: LocationForeignTable must name the vehicle
                // table and LocationID must meet the operator.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdForeignTable = GetFieldDescriptor("LocationForeignTable|(string)|RefrigerantAllocation|LocationForeignTable");
                Garrora.Search.TFieldDescriptor tfdForeignID = GetFieldDescriptor("LocationID|(int)|RefrigerantAllocation|LocationID");

                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        TVehicle.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignID.IsTEXT, tfdForeignID.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * CONTACT COMPANY ADDRESS *
            else if (fd.FQFieldName.Contains("***VIRTUAL_CONTACT_COMPANY"))
            {
                // Uses the _SITE_Address alias: the site address must belong to a company through
                // ForeignTable, with ForeignID meeting the operator. This branch comes after
                // ***VIRTUAL_CONTACT_COMPANY_NAME, which contains this marker, so name searches
                // never reach it.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdForeignTable = GetFieldDescriptor("ForeignTable|(string)|_SITE_Address|ForeignTable");
                Garrora.Search.TFieldDescriptor tfdForeignID = GetFieldDescriptor("ForeignID|(int)|_SITE_Address|ForeignID");
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        TCompany.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignID.IsTEXT, tfdForeignID.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * CONTACT SITE ADDRESS *
            else if (fd.FQFieldName.Contains("***VIRTUAL_CONTACT_SITE_WHOLEADDRESS"))
            {
                // Six-column address match on the _SITE_Address alias.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdL1 = GetFieldDescriptor("Site Line 1|(string)|_SITE_Address|Line1");
                Garrora.Search.TFieldDescriptor tfdL2 = GetFieldDescriptor("Site Line 2|(string)|_SITE_Address|Line2");
                Garrora.Search.TFieldDescriptor tfdL3 = GetFieldDescriptor("Site Line 3|(string)|_SITE_Address|Line3");
                Garrora.Search.TFieldDescriptor tfdTown = GetFieldDescriptor("Site Town|(string)|_SITE_Address|Town");
                Garrora.Search.TFieldDescriptor tfdCounty = GetFieldDescriptor("Site County|(string)|_SITE_Address|County");
                Garrora.Search.TFieldDescriptor tfdPc = GetFieldDescriptor("Site Postcode|(string)|_SITE_Address|Postcode");

                s += TSearchQueryBuilder.BuildWhereItem(tfdL1.IsTEXT, tfdL1.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdL2.IsTEXT, tfdL2.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdL3.IsTEXT, tfdL3.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdTown.IsTEXT, tfdTown.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdCounty.IsTEXT, tfdCounty.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdPc.IsTEXT, tfdPc.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * CONTACT ADDRESS ADDRESS *
            else if (fd.FQFieldName.Contains("***VIRTUAL_CONTACT_ADDRESS_WHOLEADDRESS"))
            {
                // Six-column address match on the _ADDRESS_Address alias.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdL1 = GetFieldDescriptor("Address Line 1|(string)|_ADDRESS_Address|Line1");
                Garrora.Search.TFieldDescriptor tfdL2 = GetFieldDescriptor("Address Line 2|(string)|_ADDRESS_Address|Line2");
                Garrora.Search.TFieldDescriptor tfdL3 = GetFieldDescriptor("Address Line 3|(string)|_ADDRESS_Address|Line3");
                Garrora.Search.TFieldDescriptor tfdTown = GetFieldDescriptor("Address Town|(string)|_ADDRESS_Address|Town");
                Garrora.Search.TFieldDescriptor tfdCounty = GetFieldDescriptor("Address County|(string)|_ADDRESS_Address|County");
                Garrora.Search.TFieldDescriptor tfdPc = GetFieldDescriptor("Address Postcode|(string)|_ADDRESS_Address|Postcode");

                s += TSearchQueryBuilder.BuildWhereItem(tfdL1.IsTEXT, tfdL1.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdL2.IsTEXT, tfdL2.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdL3.IsTEXT, tfdL3.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdTown.IsTEXT, tfdTown.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdCounty.IsTEXT, tfdCounty.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdPc.IsTEXT, tfdPc.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * STAFF CONTACT ADDRESS *
            else if (fd.FQFieldName.Contains("***VIRTUAL_STAFFCONTACT_ADDRESS_WHOLEADDRESS"))
            {
                // Six-column address match on the _ADDRESS_Address alias, under the staff contact
                // marker.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdL1 = GetFieldDescriptor("Address Line 1|(string)|_ADDRESS_Address|Line1");
                Garrora.Search.TFieldDescriptor tfdL2 = GetFieldDescriptor("Address Line 2|(string)|_ADDRESS_Address|Line2");
                Garrora.Search.TFieldDescriptor tfdL3 = GetFieldDescriptor("Address Line 3|(string)|_ADDRESS_Address|Line3");
                Garrora.Search.TFieldDescriptor tfdTown = GetFieldDescriptor("Address Town|(string)|_ADDRESS_Address|Town");
                Garrora.Search.TFieldDescriptor tfdCounty = GetFieldDescriptor("Address County|(string)|_ADDRESS_Address|County");
                Garrora.Search.TFieldDescriptor tfdPc = GetFieldDescriptor("Address Postcode|(string)|_ADDRESS_Address|Postcode");

                s += TSearchQueryBuilder.BuildWhereItem(tfdL1.IsTEXT, tfdL1.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdL2.IsTEXT, tfdL2.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdL3.IsTEXT, tfdL3.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdTown.IsTEXT, tfdTown.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdCounty.IsTEXT, tfdCounty.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdPc.IsTEXT, tfdPc.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2,
                        criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * QUALIFICATION ITEM * CONTACT ID
            else if (fd.FQFieldName.Contains("***VIRTUAL_QUALIFICATION_CONTACTID"))
            {
                // Qualification items owned by a contact with the given ForeignID. Value2 is
                // passed, so BETWEEN works on two int IDs.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdType = GetFieldDescriptor("Type (Engineer/Supplier)|(string)|QualificationItem|ForeignTable|QUALIFICATION_ITEM_TYPE_DROPDOWN");
                s += TSearchQueryBuilder.BuildWhereItem(tfdType.IsTEXT, tfdType.FQFieldName,
                        TContact.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += " And ";

                Garrora.Search.TFieldDescriptor tfdID = GetFieldDescriptor("ForeignID|(int)|QualificationItem|ForeignID");
                s += TSearchQueryBuilder.BuildWhereItem(tfdID.IsTEXT, tfdID.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * QUALIFICATION ITEM * NO LONGER EMPLOYED
            else if (fd.FQFieldName.Contains("***VIRTUAL_QUALIFICATION_NOLONGEREMPLOYED"))
            {
                // Contact-owned items must meet the NoLongerEmployed test. Company-owned items
                // pass unconditionally through the OR.
                s += " ((";
                
                Garrora.Search.TFieldDescriptor tfdType = GetFieldDescriptor("Type (Engineer/Supplier)|(string)|QualificationItem|ForeignTable|QUALIFICATION_ITEM_TYPE_DROPDOWN");
                s += TSearchQueryBuilder.BuildWhereItem(tfdType.IsTEXT, tfdType.FQFieldName,
                        TContact.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += " AND ";

                Garrora.Search.TFieldDescriptor tfdNLE = GetFieldDescriptor("No Longer Employed|(bool)|_CONTACT_Contact|NoLongerEmployed");
                s += TSearchQueryBuilder.BuildWhereItem(tfdNLE.IsTEXT, tfdNLE.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);

                s += ") ";
                s += " OR ";
                s += "(";
                tfdType = GetFieldDescriptor("Type (Engineer/Supplier)|(string)|QualificationItem|ForeignTable|QUALIFICATION_ITEM_TYPE_DROPDOWN");
                s += TSearchQueryBuilder.BuildWhereItem(tfdType.IsTEXT, tfdType.FQFieldName,
                        TCompany.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += ")) ";
            }
            #endregion
            #region * QUALIFICATION ITEM * COMPANYID
            else if (fd.FQFieldName.Contains("***VIRTUAL_QUALIFICATION_COMPANYID"))
            {
                // Qualification items owned by a company with the given ForeignID. Value2 is
                // passed as in the contact test.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdType = GetFieldDescriptor("Type (Engineer/Supplier)|(string)|QualificationItem|ForeignTable|QUALIFICATION_ITEM_TYPE_DROPDOWN");
                s += TSearchQueryBuilder.BuildWhereItem(tfdType.IsTEXT, tfdType.FQFieldName,
                        TCompany.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += " AND ";

                Garrora.Search.TFieldDescriptor tfdID = GetFieldDescriptor("ForeignID|(int)|QualificationItem|ForeignID");
                s += TSearchQueryBuilder.BuildWhereItem(tfdID.IsTEXT, tfdID.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * QUALIFICATION ITEM * EXPIRED
            else if (fd.FQFieldName.Contains("***VIRTUAL_QUALIFICATIONITEM_EXPIRED"))
            {
                // Only a Boolean value adds anything. True gives ValidTo < today; LESS_THAN cuts
                // the date to midnight, so this means expired before today. False gives ValidTo >=
                // today or no ValidTo at all, so items expiring today still count as valid.
                if (criteriaItem.Value != null && criteriaItem.Value is Boolean)
                {
                    Garrora.Search.TFieldDescriptor tfdType = GetFieldDescriptor("Valid To|(datetime)|QualificationItem|ValidTo");

                    if ((bool)(criteriaItem.Value) == true)
                    {
                        s += TSearchQueryBuilder.BuildWhereItem(tfdType.IsTEXT, tfdType.FQFieldName,
                            DateTime.Today.Date, null, eSearchOperator.LESS_THAN);
                    }
                    else
                    {
                        s += " (";
                        s += TSearchQueryBuilder.BuildWhereItem(tfdType.IsTEXT, tfdType.FQFieldName,
                                DateTime.Today.Date, null, eSearchOperator.MORE_THAN_EQUAL_TO);
                        s += " OR ";
                        s += TSearchQueryBuilder.BuildWhereItem(tfdType.IsTEXT, tfdType.FQFieldName,
                                null, null, eSearchOperator.IS);
                        s += ") ";
                    }
                }
            }
            #endregion 
            #region * INVOICED *
            else if (fd.FQFieldName.Contains("***VIRTUAL_INVOICED"))
            {
                Garrora.Search.TFieldDescriptor tfd = GetFieldDescriptor("Invoice No|(int)|_INVOICE_Invoice|InvoiceNumber"); //join is made in TInvoiceItemSearch so "_INVOICE_Invoice" match TQuoteItemSearch

                // True means an invoice number above zero, and false means no invoice number. An
                // invoice number of zero meets neither, and a value that is not a Boolean adds
                // nothing.
                if(criteriaItem.Value is bool)
                {
                    if((bool)criteriaItem.Value == true)
                    {
                        s += TSearchQueryBuilder.BuildWhereItem(tfd.IsTEXT, tfd.FQFieldName,
                            0, null, eSearchOperator.MORE_THAN);
                    }
                    else
                    {
                        s += TSearchQueryBuilder.BuildWhereItem(tfd.IsTEXT, tfd.FQFieldName,
                            null, null, eSearchOperator.IS);
                    }
                }
            }
            #endregion
            #region * ADDRESS CONTACT NAME ADDRESS CONTACT *
            else if (fd.FQFieldName.Contains("***VIRTUAL_COMPANYADDRESS_CONTACT_NAME"))
            {
                // Same full-name and part-name test as the contact name marker, on the
                // _CONTACT_Contact alias.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdForename = GetFieldDescriptor("Contact First Name|(string)|_CONTACT_Contact|FirstName");
                Garrora.Search.TFieldDescriptor tfdSurname = GetFieldDescriptor("Contact Surname|(string)|_CONTACT_Contact|Surname");
                s += TSearchQueryBuilder.BuildWhereItem(false, tfdForename.FQFieldName + "+' '+" + tfdSurname.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(false, tfdForename.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(false, tfdSurname.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += ") ";
            }
            #endregion

            #region Magic isused column

            else if (fd.FQFieldName.Contains("***VIRTUAL_ISUSED"))
            {
                // Used means the certificate JSON is present and not empty: IS NOT NULL AND <> ''.
                // Unused means IS NULL OR = ''. The spec is (string), not (text), so the
                // empty-string tests stay exact and are not turned into LIKE '%%', which would
                // match every row.
                Garrora.Search.TFieldDescriptor tfd = GetFieldDescriptor("Certificate Data|(string)|CertificateData|CertificateJson"); 

                if (criteriaItem.Value is bool)
                {
                    if ((bool)criteriaItem.Value == true)
                    {
                        s += TSearchQueryBuilder.BuildWhereItem(tfd.IsTEXT, tfd.FQFieldName,
                            null, null, eSearchOperator.NOT_IS);
                        s += " AND ";
                        s += TSearchQueryBuilder.BuildWhereItem(tfd.IsTEXT, tfd.FQFieldName,
                            "", "", eSearchOperator.NOT_EQUALS);
                    }
                    else
                    {
                        s += " (";
                        s += TSearchQueryBuilder.BuildWhereItem(tfd.IsTEXT, tfd.FQFieldName,
                            null, null, eSearchOperator.IS);

                        s += " OR ";
                        s += TSearchQueryBuilder.BuildWhereItem(tfd.IsTEXT, tfd.FQFieldName,
                             "", "", eSearchOperator.EQUALS);
                        s += ") ";
                    }

                }
            }
            #endregion

            #region * FULL NAME CONTACT *
            else if (fd.FQFieldName.Contains("***VIRTUAL_CONTACT_FULLNAME"))
            {
                // Same full-name test, on the unprefixed Contact table.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdForename = GetFieldDescriptor("First Name|(string)|Contact|FirstName");
                Garrora.Search.TFieldDescriptor tfdSurname = GetFieldDescriptor("Surname|(string)|Contact|Surname");
                s += TSearchQueryBuilder.BuildWhereItem(false, tfdForename.FQFieldName + "+' '+" + tfdSurname.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(false, tfdForename.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += " OR ";
                s += TSearchQueryBuilder.BuildWhereItem(false, tfdSurname.FQFieldName,
                        criteriaItem.Value, criteriaItem.Value2, criteriaItem.Operator);
                s += ") ";
            }
            #endregion
            #region * SLA * CONTRACT EXCHANGE FILTER
            else if (fd.FQFieldName.Contains("***VIRTUAL_EQUIPMENT_CONTRACT_VISITID"))
            {
                // Equipment linked to a contract visit: the link's ForeignTable must name the
                // contract visit table and ForeignID must meet the operator. The spec says (int)
                // for ForeignTable, but the string value decides the output.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdForeignTable = GetFieldDescriptor("ForeignTable|(int)|_EQUIPMENTLINK_EquipmentLink|ForeignTable");
                Garrora.Search.TFieldDescriptor tfdForeignID = GetFieldDescriptor("ForeignID|(int)|_EQUIPMENTLINK_EquipmentLink|ForeignID");
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignTable.IsTEXT, tfdForeignTable.FQFieldName,
                        TContractVisit.DatabaseTableName, null, eSearchOperator.EQUALS);
                s += " AND ";
                s += TSearchQueryBuilder.BuildWhereItem(tfdForeignID.IsTEXT, tfdForeignID.FQFieldName,
                        criteriaItem.Value, null, criteriaItem.Operator);

                s += ") ";
            }
            #endregion
            #region * SLA. TRIGGERED INSTANCES *
            else if (fd.FQFieldName.Contains("***VIRTUAL_SLAINSTANCE_TRIGGERED"))
            {
                // A triggered SLA instance is active, has already started, has a positive trigger
                // time, and is past its start plus that many minutes. The start test uses this
                // machine's clock, written in ISO form and converted with style 126. The last test
                // uses the database server's GETDATE(), so the two tests can use different clocks.
                // Example: a start of 09:00 with TriggerTime 30 counts as triggered once the
                // server time passes 09:30.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdIsActive = GetFieldDescriptor("SLA Active|(bool)|ServiceLevelAgreementInstance|IsActive|BOOLEAN_YESNO_DROPDOWN");
                s += TSearchQueryBuilder.BuildWhereItem(tfdIsActive.IsTEXT, tfdIsActive.FQFieldName,
                        true, null, eSearchOperator.EQUALS);
                s += " AND ([ServiceLevelAgreementInstance].[StartDateTime] < CONVERT(datetime2, '" + DateTime.Now.ToString("s", CultureInfo.InvariantCulture) + "', 126))";
                s += " AND ";
                Garrora.Search.TFieldDescriptor tfdTriggerTime = GetFieldDescriptor("TriggerTime|(int)|ServiceLevelAgreementInstance|TriggerTime");                
                s += TSearchQueryBuilder.BuildWhereItem(tfdTriggerTime.IsTEXT, tfdTriggerTime.FQFieldName,
                        0, null, eSearchOperator.MORE_THAN);

                s += " AND (GETDATE() > DATEADD(MINUTE, [ServiceLevelAgreementInstance].[TriggerTime], [ServiceLevelAgreementInstance].[StartDateTime]))";


                s += ") ";
            }
            #endregion
            #region * SLA. TRIGGERED INSTANCES *
            else if (fd.FQFieldName.Contains("***VIRTUAL_SLAPROJECTINSTANCE_TRIGGERED"))
            {
                // Same SQL as the triggered-instance test above; only the marker is different.
                s += " (";

                Garrora.Search.TFieldDescriptor tfdIsActive = GetFieldDescriptor("SLA Active|(bool)|ServiceLevelAgreementInstance|IsActive|BOOLEAN_YESNO_DROPDOWN");
                s += TSearchQueryBuilder.BuildWhereItem(tfdIsActive.IsTEXT, tfdIsActive.FQFieldName,
                        true, null, eSearchOperator.EQUALS);
                s += " AND ([ServiceLevelAgreementInstance].[StartDateTime] < CONVERT(datetime2, '" + DateTime.Now.ToString("s", CultureInfo.InvariantCulture) + "', 126))";
                s += " AND ";
                Garrora.Search.TFieldDescriptor tfdTriggerTime = GetFieldDescriptor("TriggerTime|(int)|ServiceLevelAgreementInstance|TriggerTime");
                s += TSearchQueryBuilder.BuildWhereItem(tfdTriggerTime.IsTEXT, tfdTriggerTime.FQFieldName,
                        0, null, eSearchOperator.MORE_THAN);

                s += " AND (GETDATE() > DATEADD(MINUTE, [ServiceLevelAgreementInstance].[TriggerTime], [ServiceLevelAgreementInstance].[StartDateTime]))";


                s += ") ";
            }
            #endregion
        }
    }

    #endregion
}

namespace Core.Exceptions
{
    /// <summary>
    /// Thrown by _BuildSQL and _GetViewList when the criteria tree is invalid. Message is built on
    /// every read from the stored kind. An unknown kind gives only the fixed opening and closing
    /// text.
    /// </summary>
    public class SearchCriteraException : Exception
    {
        private eSearchCriteriaExceptionType _exceptionType;
        public override string Message
        {
            get
            {
                string explanation = "";
                switch (_exceptionType)
                {
                    case eSearchCriteriaExceptionType.Empty:
                        explanation = "The search criteria is empty, it may have been set to restrict a list past the maximum output rows.";
                        break;
                    case eSearchCriteriaExceptionType.Recursed:
                        explanation = "The search criteria contains a recursion so is invalid.";
                        break;
                    case eSearchCriteriaExceptionType.Reused:
                        explanation = "The search criteria contains repeated references so is invalid.";
                        break;
                    default:
                        break;
                }
                return "Invalid Search Criteria. " + explanation + ". Please submit a ticket.";
            }
        }

        public SearchCriteraException(eSearchCriteriaExceptionType exceptionType) : base()
        {
            _exceptionType = exceptionType;
        }
    }
}
