
/*
 * Reports an unexpected index on a table without any fix: IsFixable is false, no action is
 * overridden, and the user-friendly message is empty.
 */
namespace Garrora.Data.SchemaManagement
{
    public class UnexpectedIndex : SchemaIssueBase
    {
        public override bool IsFixable
        {
            get { return false; }
        }

        public string Index { get; set; }
        public string Table { get; set; }

        public UnexpectedIndex(string Connection)
            : base(Connection)
        {
        }

        public override string Message
        {
            get
            {
                // Example: Unexpected index [IX_Old] on table [Orders].
                return "Unexpected index [" + Index + "] on table [" + Table + "]";
            }
        }

        public override string UserFriendlyMessage
        {
            get { return string.Empty; }
        }

        public override string BadDatabaseActionTypeString
        {
            get { return "Unexpected Index"; }
        }
    }
}
