/*
 * Declares the message queue table for TableSchemaBase as a flat list of 32 nullable columns. The
 * constructor passes TMessageQueue as the row type, and Columns is the only member overridden, so
 * indexes, constraints and sync participation come from the base class.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Table schema for queued outgoing messages, holding the transport, recipients, retry state,
    /// the originating client and server, and the record the message relates to.
    /// </summary>
    public class MessageQueue : Schemas.TableSchemaBase
    {
        /// <summary>
        /// Gives the base class TMessageQueue as the row type; no other state is set.
        /// </summary>
        public MessageQueue()
            : base(typeof(TMessageQueue))
        {
        }

        /// <summary>
        /// Two column pairs each join a name to an ID: ForeignTable with ForeignID, and
        /// BaseObjectType with BaseObjectID. Message is ntext, so the column puts no limit on body
        /// length, while Subject, To and From each stop at 200 characters.
        /// </summary>
        public override string[,] Columns
        {
            // A new array is built on each read. The brackets around To and From matter, since
            // both are T-SQL keywords and would break generated SQL without them.
            get
            {
                // Attempts, LastAttempt and NextAttempt hold the retry state, while Sent,
                // Processed and OnHold are separate flags.
                return new string[,]
                {
                    { "[Transport]", "[nvarchar](100) NULL" },
                    { "[InternalMessageType]", "[nvarchar](100) NULL" },
                    { "[To]", "[nvarchar](200) NULL" },
                    { "[From]", "[nvarchar](200) NULL" },
                    { "[Attempts]", "[int] NULL" },
                    { "[Sent]", "[bit] NULL" },
                    { "[Processed]", "[bit] NULL" },
                    { "[OnHold]", "[bit] NULL" },
                    { "[Status]", "[nvarchar](200) NULL" },
                    { "[LastAttempt]", "[datetime] NULL" },
                    { "[NextAttempt]", "[datetime] NULL" },
                    { "[ForeignID]", "[int] NULL" },
                    { "[ForeignTable]", "[nvarchar](100) NULL" },
                    { "[DeleteAttachementAfterSent]", "[bit] NULL" },
                    { "[SMTPHTML]", "[bit] NULL" },
                    { "[SMTPSendReport]", "[bit] NULL" },
                    { "[ClientMachine]", "[nvarchar](200) NULL" },
                    { "[ClientApplication]", "[nvarchar](200) NULL" },
                    { "[ClientSessionID]", "[nvarchar](200) NULL" },
                    { "[ToUserID]", "[int] NULL"},
                    { "[ServerMachine]", "[nvarchar](200) NULL" },
                    { "[ServerApplication]", "[nvarchar](200) NULL" },
                    { "[Subject]", "[nvarchar](200) NULL" },
                    { "[Message]", "[ntext] NULL" },
                    { "[AdditionalData]", "[nvarchar](200) NULL" },
                    { "[BaseObjectType]", "[nvarchar](200) NULL" },
                    { "[BaseObjectID]", "[int] NULL" },
                    { "[PrintTemplateID]", "[int] NULL" },
                    { "[IncludeGarroraCert]", "[bit] NULL" },
                    { "[DocumentIDs]", "[nvarchar](255) NULL" },
                    { "[MSTeamsWebHookID]", "[int] NULL" },
                    { "[MessageUsingFormattedText]", "[bit] NULL" },
                };
            }
        }
    }
}
