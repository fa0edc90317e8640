/*
 * Maps a notification row that ties a user to a ticket update, with an acknowledged flag and an
 * update type. LoadDataSpecific reads the scalars, parsing the update type from text.
 * BuildResultSpecific then attaches the linked XTicketUpdate by the TicketUpdateID key, so
 * TicketUpdateComments can show its text.
 */
using System.Collections;
using Garrora.ReportClasses;
using System.Data.Common;
using System.Collections.Generic;

namespace Garrora.Data.X
{
    public class XTicketUpdateNotification : XBase
    {
        /// <summary>
        /// The backing field is explicit because Enum.TryParse needs an out variable, and a
        /// property cannot supply one.
        /// </summary>
        private TTicketUpdate.eUpdateType _UpdateType;

        protected override string GetDatabaseTableName
        {
            get { return TConst.ObjectMetadata[typeof(TTicketUpdateNotification)].DatabaseTable;  }
        }
        public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XTicketUpdateNotification>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        [XField("TicketID")]
        public int TicketID { get; private set; }
        [XField("TicketUpdateID")]
        public int TicketUpdateID { get; private set; }
        [XField("UserID")]
        public int UserID { get; private set; }

        [XField("Acknowledged")]
        public bool Acknowledged { get; private set; }
        [XField("UpdateType")]
        public TTicketUpdate.eUpdateType UpdateType
        {
            get { return _UpdateType; }
            private set { _UpdateType = value; }
        }

        /// <summary>
        /// The key column is named with nameof(TicketUpdateID), so it follows any rename of that
        /// property.
        /// </summary>
        [XForeignKey(nameof(TicketUpdate), nameof(XTicketUpdate.ID), nameof(TicketUpdateID))]
        public XTicketUpdate TicketUpdate { get; private set; }

        [XPropertyDependency("TicketUpdate", nameof(XTicketUpdate.ID), nameof(XTicketUpdate.Comments))]
        public string TicketUpdateComments => TicketUpdate != null ? TicketUpdate.Comments : "";

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // The name passed must match the TicketUpdate property's name for the link to be
            // filled.
            this.ReadSingleton<XTicketUpdateNotification, XTicketUpdate>(path, stuff, nameof(TicketUpdate), true);
        }

        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var field in nonXBaseFieldItems)
            {

                switch (field.FieldName)
                {
                    case "TicketID":
                        TicketID = XAssignValue(TicketID, dr[field.Ordinal]) as int? ?? 0;
                        break;
                    case "TicketUpdateID":
                        TicketUpdateID = XAssignValue(TicketUpdateID, dr[field.Ordinal]) as int? ?? 0;
                        break;
                    case "UserID":
                        UserID = XAssignValue(UserID, dr[field.Ordinal]) as int? ?? 0;
                        break;
                    case "Acknowledged":
                        // A value that is not a boxed bool, such as null, leaves Acknowledged
                        // false.
                        Acknowledged = XAssignValue(Acknowledged, dr[field.Ordinal]) as bool? ?? false;
                        break;
                    case "UpdateType":
                        // The column is read as text and then parsed to the enum by name.
                        // FollowUp's name is passed as the default, and a null result becomes an
                        // empty string, which the parse rejects.
                        string updateTypeString = XAssignValue(TTicketUpdate.eUpdateType.FollowUp.ToString(), dr[field.Ordinal]) ?? string.Empty;
                        // Any failed parse falls back to FollowUp. That covers an empty string, an
                        // unknown name, or a name differing only in case, since this overload is
                        // case-sensitive. A numeric string such as "7" parses even if no member
                        // has that value.
                        if (!System.Enum.TryParse(updateTypeString, out _UpdateType))
                            _UpdateType = TTicketUpdate.eUpdateType.FollowUp;

                        break;

                    default:
                        break;
                }
            }
        }
    }
}
