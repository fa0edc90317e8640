/*
 * Reports a view that is absent and creates it from its XViewSchemaBase, choosing between two
 * numbered variants and the plain view through AccessViewNumber.
 */
using Garrora.Data.SchemaManagement.Schemas;
using Core.Exceptions;

namespace Garrora.Data.SchemaManagement
{
    public class MissingView : SchemaIssueBase
    {
        public override bool IsFixable
        {
            get { return true; }
        }

        /// <summary>
        /// Private by default accessibility and set only in the constructor.
        /// </summary>
        XViewSchemaBase ViewSchema { get; set; }

        public int? AccessViewNumber { get; set; }

        public MissingView(XViewSchemaBase schema, string Connection)
            : base(Connection)
        {
            ViewSchema = schema;
        }

        public override string Message
        {
            get
            {
                // The number goes before every closing bracket: [vwOrders] with AccessViewNumber 2
                // reads [vwOrders2], and with null stays [vwOrders].
                return "Missing view " + ViewSchema.DatabaseTable.Replace("]", $"{AccessViewNumber}]");
            }
        }

        public override string UserFriendlyMessage
        {
            // Unlike Message, this text leaves out the view number.
            get { return "Adding view " + ViewSchema.DatabaseTable; }
        }

        public override string BadDatabaseActionTypeString
        {
            get { return "Missing View"; }
        }

        public override void RunAction()
        {
            try
            {
                // 1 and 2 select CreateView1 and CreateView2; null or any other value creates the
                // plain view.
                if (AccessViewNumber == 1)
                {
                    ViewSchema.CreateView1(Connection, TContext.Current.ApplicationFlavour.Major);
                }
                else if (AccessViewNumber == 2)
                {
                    ViewSchema.CreateView2(Connection, TContext.Current.ApplicationFlavour.Major);
                }
                else
                {
                    ViewSchema.Create(Connection, TContext.Current.ApplicationFlavour.Major, true);
                }
            }
            catch (DbException dbex)
            {
                // Only TableAlreadyExists is swallowed.
                if (dbex.Error != Core.Db.Errors.TableAlreadyExists)
                {
                    throw;
                }
            }
        }
    }
}
