/*
 * Declares the one filterable audit field, Message, as a pipe-separated label, type, table and
 * column string.
 */
namespace Garrora.Search
{
    using Garrora.Data;

    public class TAuditField : TSearchableFieldClass
    {
        public const string auditTable = "Audit";

        [GarroraCanFilterAttribute()]
        public const string Message = "Message|(string)|" + TAuditField.auditTable + "|Message";

    }
}
