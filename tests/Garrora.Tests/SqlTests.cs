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
            string name = "O'Brien's " + Guid.NewGuid().ToString("N").Substring(0, 6);
            string insert = Sql.Format("insert into [Debug] ([MethodName], [Message]) values ('{0}', '{1}')", name, null);
            string count = Sql.Format("select count(*) from [Debug] where [MethodName] = '{0}'", name);

            Assert.ThrowsAny<Exception>(() => Sql.ExecuteWithinTransaction(new List<string> { insert, "insert into [NoSuchTable] ([ID]) values (1)" }));
            Assert.Equal(0, Sql.ExecuteGetFirstValue(count));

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
            var thread = new System.Threading.Thread(() =>
            {
                try { columns = Sql.GetListOfColumnsAndTypes(ci, "[Debug]"); Sql.DatabaseSize(ci); tables = Sql.GetListOfTables(ci, false); }
                catch (Exception ex) { error = ex; }
            }) { Name = TConst.ThreadPrefixMarker + "OtherSoap" };
            thread.Start();
            thread.Join();

            Assert.Null(error);
            Assert.Equal("int", columns.Find(c => c.Name == "ID").Type);
            Assert.Contains("[Debug]", tables);
        }
    }
}
