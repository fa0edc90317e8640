/*
 * Anonymises a fixed list of contacts by ID through the shared loop in GDPRProcessBase.Run: GetIDs
 * supplies "Contact"-tagged IDs, GetItemObject loads each contact, and Anonymiseitem processes it.
 * Anonymiseitem counts each contact it handles and keeps the last ID, and WriteAuditLog reads both
 * after the loop to write at most one permanent audit entry.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;


namespace Garrora.GDPR
{
    public class GDPRContactAnonymisationProcess : GDPRProcessBase
    {
        private List<int> _ContactIDList;
        private int _AnonymisedContactCount;
        private int _AnonymisedContactID;
        public GDPRContactAnonymisationProcess(List<int> contactIDs)
        {
            // Copied so changes the caller makes to its list later do not alter the work; a null
            // list throws.
            _ContactIDList = new List<int>(contactIDs);
        }
        override public int ItemCount
        {
            get
            {
                return this._ContactIDList.Count;
            }
        }

        protected override TBase GetItemObject(Tuple<string, int> ID)
        {
            // Item2 holds the contact ID; the tag is not checked.
            return new TContact(ID.Item2, TBase.eReadOptions.Any_USE_WITH_CARE);
        }

        protected override void Anonymiseitem(TBase obj)
        {
            // A null or non-contact object is neither anonymised nor counted.
            if ((obj as TContact) != null)
            {
                // Passes false as the first flag, where the staff process passes true for the same
                // helper.
                GDPRHelper.AnonymiseContact(obj as  TContact, false, true, true, true);
                // Overwritten on each success, so after the run it holds the last contact handled;
                // it is read only when the count is 1.
                _AnonymisedContactID = obj.ID;
                _AnonymisedContactCount++;
            }
        }

        protected override List<Tuple<string, int>> GetIDs()
        {
            return _ContactIDList.ConvertAll<Tuple<string, int>>(o =>
            new Tuple<string, int>("Contact", o));
        }

        public override void WriteAuditLog()
        {
            string log;

            if (this._AnonymisedContactCount == 1)
            {
                log = "Anonymised 1 contact";
            }
            else
            {
                log = "Anonymised " + _AnonymisedContactCount.ToString() + " contacts";
            }

            // For one anonymised contact, the audit records the ID of the contact that was changed.
            if (_AnonymisedContactCount == 1)
            {
                TAudit.Write(TConst.eAuditLevel.Permanent, TConst.AuditType.GDPRAnon, log, null, TContact.DatabaseTableName, _AnonymisedContactID, "", "", "");
            }
            else if (_AnonymisedContactCount > 1)
            {
                // With more than one contact the record ID is 0, because no single row applies.
                TAudit.Write(TConst.eAuditLevel.Permanent, TConst.AuditType.GDPRAnon, log, null, TContact.DatabaseTableName, 0, "", "", "");
            }
        }
    }
}
