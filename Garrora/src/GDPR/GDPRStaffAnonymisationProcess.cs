/*
 * Anonymises staff members given as contact IDs, using the shared loop in GDPRProcessBase.Run.
 * GetIDs tags each ID "Contact", GetItemObject loads a contact, and Anonymiseitem runs the contact
 * anonymiser with its first flag set to true, counting successes and keeping the last ID.
 * WriteAuditLog turns the count into at most one permanent audit entry against the contact table.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;


namespace Garrora.GDPR
{
    public class GDPRStaffAnonymisationProcess : GDPRProcessBase
    {
        private List<int> _StaffIDList;
        private int _AnonymisedStaffCount;
        private int _AnonymisedStaffID;

        public GDPRStaffAnonymisationProcess(List<int> staffContactIDs)
        {
            // The IDs are copied, so the caller's list can change afterwards without affecting the
            // run; a null list throws.
            _StaffIDList = new List<int>(staffContactIDs);
        }
        override public int ItemCount
        {
            get
            {
                return _StaffIDList.Count;
            }
        }

        protected override TBase GetItemObject(Tuple<string, int> ID)
        {
            // Staff are loaded as plain contacts from Item2; the tag is ignored.
            return new TContact(ID.Item2, TBase.eReadOptions.Any_USE_WITH_CARE);
        }

        protected override void Anonymiseitem(TBase obj)
        {
            // A null or non-contact object is skipped and left out of the count.
            if ((obj as TContact) != null)
            {
                GDPRHelper.AnonymiseContact(obj as TContact, true, true, true, true);
                _AnonymisedStaffCount++;
                // Only the last ID survives; it is used only when exactly one staff member was
                // handled.
                _AnonymisedStaffID = obj.ID;
            }
        }

        protected override List<Tuple<string, int>> GetIDs()
        {
            return _StaffIDList.ConvertAll<Tuple<string, int>>(o =>
                new Tuple<string, int>("Contact", o));
        }

        public override void WriteAuditLog()
        {
            string log;

            if (_AnonymisedStaffCount == 1)
            {
                log = "Anonymised 1 staff member";
            }
            else
            {
                // Zero takes this branch too, but the checks below write nothing for zero.
                log = "Anonymised " + _AnonymisedStaffCount.ToString() + " staff members";
            }

            // For one staff member the audit records the ID of the contact that was anonymised.
            // Nothing is written for zero.
            if (_AnonymisedStaffCount == 1)
            {
                TAudit.Write(TConst.eAuditLevel.Permanent, TConst.AuditType.GDPRAnon, log, null, TContact.DatabaseTableName, _AnonymisedStaffID, "", "", "");
            }
            else if (_AnonymisedStaffCount > 1)
            {
                // Several staff members give a record ID of 0, since no single contact applies.
                TAudit.Write(TConst.eAuditLevel.Permanent, TConst.AuditType.GDPRAnon, log, null, TContact.DatabaseTableName, 0, "", "", "");
            }
        }


    }
}
