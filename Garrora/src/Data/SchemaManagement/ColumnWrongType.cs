
/*
 * Describes a column whose type in the database differs from the expected type; it only reports
 * the mismatch, is marked not fixable, overrides no action and gives an empty user-friendly
 * message.
 */
namespace Garrora.Data.SchemaManagement
{
    public class ColumnWrongType : SchemaIssueBase
    {
        public override bool IsFixable
        {
            get { return false; }
        }

        public string Table { get; set; }
        public string Column { get; set; }
        public string ExpectedType { get; set; }
        public string ActualType { get; set; }

        public ColumnWrongType(string Connection)
            : base(Connection)
        {
        }

        public override string Message
        {
            get
            {
                // Example: Table [Orders], Column [Total]  Expected decimal but found int, with
                // the two spaces kept.
                return "Table [" + Table + "], Column [" + Column + "]  Expected " + ExpectedType + " but found " + ActualType;
            }
        }

        public override string UserFriendlyMessage
        {
            get { return string.Empty; }
        }

        public override string BadDatabaseActionTypeString
        {
            get { return "Incorrect Column Type"; }
        }
    }
}
