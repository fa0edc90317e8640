/*
 * Creates, on SQL Server connections only, a stored procedure named SearchAllTables that returns
 * every row whose character column contains a given text. The procedure walks the user base tables
 * in name order, and within each table its char, varchar, nchar, nvarchar and ntext columns. For
 * each column it runs a dynamic LIKE query and collects the hits in a temp table, which it returns
 * as id, schema, table, column and value. Drop removes a procedure whose name comes from the
 * metadata entry held in DatabaseTableName.
 */
using System.Linq;

namespace Garrora.Data
{
    public class SPSearchAllTables
    {
        /// <summary>
        /// Resolved once from TConst.ObjectMetadata when the class is first used. Drop builds its
        /// statement from this value.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(SPSearchAllTables)].DatabaseTable;

        public static void Create(string connectionSpec)
        {

            // On other database types Create does nothing at all.
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
            {
                string procText = "";
                procText += "create proc [SearchAllTables] ";
                procText += "( ";
                procText += "	@searchFor nvarchar(100) ";
                procText += ") ";
                procText += "AS ";
                procText += "BEGIN ";
                procText += "	create table #results (id int, tableSchema nvarchar(200), tableName nvarchar(200), columnName nvarchar(200), value ntext) ";
                procText += " ";
                procText += "	set noCount on ";
                procText += " ";
                procText += "	declare @table nvarchar(200) ";
                procText += "	declare @tableSchema nvarchar(200) ";
                procText += "	declare @tableName nvarchar(200) ";
                procText += "	declare @column nvarchar(200) ";
                procText += "	 ";
                procText += "	declare @searchForLiked nvarchar(110) ";
                procText += "	 ";
                procText += "	set @table = '' ";
                // The second quotename argument makes the quote character a single quote. For
                // example, abc becomes '%abc%', and any quote inside the term is doubled.
                procText += "	set @searchForLiked = quotename('%' + @searchFor + '%','''') ";
                procText += " ";
                // @table starts as an empty string, so the first lookup finds the smallest table
                // name. The loop ends when no larger name exists and the min returns null.
                procText += "	while (@table is not null) ";
                procText += "	begin ";
                procText += "		set @column = '' ";
                procText += " ";
                procText += "		set @table =  ";
                procText += "		( ";
                procText += "select  ";
                procText += "min(quotename(TABLE_SCHEMA) + '.' + quotename(TABLE_NAME)) ";
                procText += "from INFORMATION_SCHEMA.TABLES ";
                procText += " ";
                procText += "where TABLE_TYPE = 'BASE TABLE' ";
                procText += " ";
                // Keyset walk: each pass takes the smallest bracketed schema.table strictly
                // greater than the previous one, so every table is visited once in ascending
                // order.
                procText += "and quotename(TABLE_SCHEMA) + '.' + quotename(TABLE_NAME) > @table ";
                procText += " ";
                procText += "and objectProperty( ";
                // Excludes objects flagged as shipped with SQL Server.
                procText += "object_id(quotename(TABLE_SCHEMA) + '.' + quotename(TABLE_NAME)), 'IsMSShipped' ";
                procText += ") = 0 ";
                procText += " ";
                procText += "		) ";
                procText += " ";
                // @column is reset to '' at the start of each table pass. The inner loop ends when
                // min finds no further column and returns null.
                procText += "		while ((@table IS NOT NULL) AND (@column IS NOT NULL)) ";
                procText += "		begin ";
                procText += "			set @column = ";
                procText += "			( ";
                procText += "select min (quotename(COLUMN_NAME)) ";
                procText += "from INFORMATION_SCHEMA.COLUMNS ";
                procText += "where TABLE_SCHEMA = parsename(@table, 2) ";
                procText += "and TABLE_NAME	= parsename(@table, 1) ";
                // Only these text types are searched, so numeric, date and other columns are never
                // compared.
                procText += "and DATA_TYPE in ('char', 'varchar', 'nchar', 'nvarchar', 'ntext') ";
                procText += "and quotename (COLUMN_NAME) > @column ";
                procText += "			) ";
                procText += "	 ";
                procText += "	 ";
                // Once @table is null the column lookup also yields null, so this block is skipped
                // on the final pass.
                procText += "if (@column is  not null) ";
                procText += "			begin  ";
                procText += "			 ";
                procText += "			set @tableSchema = quotename(parsename(@table, 2)) ";
                procText += "			set @tableName = quotename(parsename(@table, 1)) ";
                procText += "			 ";
                // insert ... exec captures the dynamic SELECT's result set into #results.
                procText += "				insert into #results ";
                procText += "				exec ";
                procText += "				( ";
                procText += "					'SELECT id,  ";
                procText += "					'''+ @tableSchema +''',  ";
                procText += "					'''+ @tableName +''',  ";
                procText += "					''' + @column + ''',  ";
                procText += "					' + @column + '  ";
                procText += "					 ";
                // The dynamic query reads an id column and filters on [__Draft] = 0. Each searched
                // table must therefore have both columns for the statement to run.
                procText += "					FROM ' + @table + ' (NOLOCK) ' + ";
                procText += "					' WHERE ' + @column + ' LIKE ' + @searchForLiked + ";
                procText += "					' AND [__Draft] = 0 '	";
                procText += "				) ";
                procText += "			end ";
                procText += "		end ";
                procText += "	end ";
                procText += " ";
                // A single result set is returned after all tables are scanned. It is empty when
                // nothing matched.
                procText += "	select id, tableSchema, tableName, columnName, value from #results ";
                procText += "end ";

                Sql.Execute(TContext.FindByConnectionSpecName(connectionSpec), procText);

            }
        }
        public static void Drop()
        {
            string drop = "drop proc " + DatabaseTableName;
            Sql.Execute(drop, false);
        }


    }
}
