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
            // The apostrophes must survive Format's quoting for the count to find the row; the
            // random suffix keeps other runs' rows out of the count.
            string name = "O'Brien's " + Guid.NewGuid().ToString("N").Substring(0, 6);
            string insert = Sql.Format("insert into [Debug] ([MethodName], [Message]) values ('{0}', '{1}')", name, null);
            string count = Sql.Format("select count(*) from [Debug] where [MethodName] = '{0}'", name);

            // The second statement fails, so the insert before it must be rolled back, leaving a
            // count of zero.
            Assert.ThrowsAny<Exception>(() => Sql.ExecuteWithinTransaction(new List<string> { insert, "insert into [NoSuchTable] ([ID]) values (1)" }));
            Assert.Equal(0, Sql.ExecuteGetFirstValue(count));

            Assert.True(Sql.ExecuteWithinTransaction(new List<string> { insert }));
            Assert.Equal(1, Sql.ExecuteGetFirstValue(count));
        }
    }
}
