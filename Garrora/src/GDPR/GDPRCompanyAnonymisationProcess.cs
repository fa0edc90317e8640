/*
 * Anonymises a fixed list of companies by ID, using the shared item loop in GDPRProcessBase.Run.
 * Run takes the work list from GetIDs, loads each company through GetItemObject and passes it to
 * Anonymiseitem, then calls WriteAuditLog once at the end. Anonymiseitem keeps a running count and
 * the last company ID, and WriteAuditLog turns these into at most one permanent audit entry.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.GDPR
{
    public class GDPRCompanyAnonymisationProcess : GDPRProcessBase
    {
        private List<int> _CompanyIDList;
        private int _AnonymisedCompanyCount;
        private int _AnonymisedCompanyID;

        public GDPRCompanyAnonymisationProcess(List<int> companyIDs)
        {
            // The caller's list is copied, so changes the caller makes to it later do not change
            // the work list; a null list throws here.
            _CompanyIDList = new List<int>(companyIDs);
        }

        override public int ItemCount 
        {
            get
            {
                return this._CompanyIDList.Count;
            }
        }

        protected override TBase GetItemObject(Tuple<string, int> ID)
        {
            // Only Item2, the numeric ID, is used; the "Company" tag is ignored.
            return new TCompany(ID.Item2, TBase.eReadOptions.Any_USE_WITH_CARE);
        }

        protected override void Anonymiseitem(TBase obj)
        {
            // A null or non-company object is skipped and not counted, so it leaves no trace in
            // the audit.
            if ((obj as TCompany) != null)
            {
                GDPRHelper.AnonymiseCompany(obj as Garrora.Data.TCompany, true);
                // Only the most recent ID is kept; it is used only when the count ends at 1.
                _AnonymisedCompanyID = obj.ID;
                _AnonymisedCompanyCount++;
            }
        }

        protected override List<Tuple<string, int>> GetIDs()
        {
            return _CompanyIDList.ConvertAll<Tuple<string, int>>(o => 
            new Tuple<string, int>("Company", o));
        }

        public override void WriteAuditLog()
        {
            string log;

            if (this._AnonymisedCompanyCount == 1)
            {
                log = "Anonymised 1 company";
            }
            else
            {
                // Zero also takes this branch and reads "Anonymised 0 companies", but the check
                // below writes nothing for zero.
                log = "Anonymised " + _AnonymisedCompanyCount.ToString() + " companies";
            }

            // For one anonymised company, the audit records the ID of the company that was
            // anonymised. Nothing is written when none succeeded.
            if (_AnonymisedCompanyCount == 1)
            {
                TAudit.Write(TConst.eAuditLevel.Permanent, TConst.AuditType.GDPRAnon, log, null, TCompany.DatabaseTableName, _AnonymisedCompanyID, "", "", "");
            }
            else if (_AnonymisedCompanyCount > 1)
            {
                // With several companies no single record applies, so 0 is passed as the record
                // ID.
                TAudit.Write(TConst.eAuditLevel.Permanent, TConst.AuditType.GDPRAnon, log, null, TCompany.DatabaseTableName, 0, "", "", "");
            }
        }


    }
}
