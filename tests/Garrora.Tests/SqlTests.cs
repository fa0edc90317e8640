/*
 * Tests in the "Database" collection check the Sql helpers. They cover quoting through Sql.Format,
 * rollback in ExecuteWithinTransaction, and column, size and table queries run against a given
 * context from a thread with a different current context. They also check that one delete of a
 * draft row and a saved row writes an AuditSQL entry only for the saved one.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using Xunit;

namespace Garrora.Tests
{
    [Collection("Database")]
    public class SqlTests
    {
        public SqlTests(NewDatabase db)
        {
        }

        [Fact]
        public void QuotedValuesAreWrittenAsGivenAndAFailedTransactionLeavesNothing()
        {
            // The apostrophes make the insert fail unless Sql.Format quotes them; the random
            // suffix makes the count match only this run's row.
            string name = "O'Brien's " + Guid.NewGuid().ToString("N").Substring(0, 6);
            string insert = Sql.Format("insert into [Debug] ([MethodName], [Message]) values ('{0}', '{1}')", name, null);
            string count = Sql.Format("select count(*) from [Debug] where [MethodName] = '{0}'", name);

            // The second statement names a missing table, so the batch throws; the zero count that
            // follows shows the first insert was rolled back with it.
            Assert.ThrowsAny<Exception>(() => Sql.ExecuteWithinTransaction(new List<string> { insert, "insert into [NoSuchTable] ([ID]) values (1)" }));
            Assert.Equal(0, Sql.ExecuteGetFirstValue(count));

            // The same insert alone commits, returns true and leaves exactly one row.
            Assert.True(Sql.ExecuteWithinTransaction(new List<string> { insert }));
            Assert.Equal(1, Sql.ExecuteGetFirstValue(count));
        }

        [Fact]
        public void AGivenContextIsReadFromItsOwnDatabaseWhenAnotherIsCurrent()
        {
            // The test database's context, used from a thread whose current context is another,
            // with no database type and reached through SOAP.
            TContext.TContextInfo ci = TContext.Current;
            TDbConfig.ConfiguredConnections.Add(new ConnectionSectionElement { Name = "OtherSoap", DatabaseType = Core.eDatabaseType.None, TransportProtocol = Core.eTransportProtocol.SOAP });
            List<Sql.DataColumnInfo> columns = null;
            string[] tables = null;
            Exception error = null;
            // The thread's name marks its current context as the OtherSoap one, while each call
            // passes ci explicitly.
            var thread = new System.Threading.Thread(() =>
            {
                // Errors are caught and stored because an exception on a raw thread would not
                // reach xUnit; Join runs before the asserts read them.
                try { columns = Sql.GetListOfColumnsAndTypes(ci, "[Debug]"); Sql.DatabaseSize(ci); tables = Sql.GetListOfTables(ci, false); }
                catch (Exception ex) { error = ex; }
            }) { Name = TConst.ThreadPrefixMarker + "OtherSoap" };
            thread.Start();
            thread.Join();

            Assert.Null(error);
            Assert.Equal("int", columns.Find(c => c.Name == "ID").Type);
            Assert.Contains("[Debug]", tables);
        }

        [Fact]
        public void OneDeleteOfADraftAndASavedRowAuditsOnlyTheSavedRowWithItsOwnMessage()
        {
            TCompany draft = new TCompany(), saved = new TCompany();
            foreach (TCompany company in new[] { draft, saved })
            {
                company.Add();
                company.CompanyName = "Audited " + Guid.NewGuid().ToString("N").Substring(0, 6);
                company.Update();
            }
            // Both companies are saved first; raw SQL then flags one as a draft and sets a key
            // value on each.
            Sql.Execute(Sql.Format("update [Company] set [__Draft] = {true}, [__KeyGUID] = 'MSG:draft<!--12345' where [ID] = {0}", draft.ID));
            Sql.Execute(Sql.Format("update [Company] set [__KeyGUID] = 'MSG:saved<!--12345' where [ID] = {0}", saved.ID));

            // A single delete removes both rows.
            Sql.Execute(Sql.Format("delete from [Company] where [ID] in ({0}, {1})", draft.ID, saved.ID));

            Assert.Equal(0, Sql.ExecuteGetFirstValue(Sql.Format("select count(*) from [AuditSQL] where [Table] = '[Company]' and [TableID] = {0}", draft.ID)));
            // Exactly one audit row is expected for the saved company, with 'saved' as its
            // Description.
            Assert.Equal(1, Sql.ExecuteGetFirstValue(Sql.Format("select count(*) from [AuditSQL] where [Table] = '[Company]' and [TableID] = {0} and [Description] = 'saved'", saved.ID)));
        }
    }
}
