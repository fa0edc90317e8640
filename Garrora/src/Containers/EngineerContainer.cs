using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Containers
{
    /// <summary>
    /// An engineer, with the subcontractor company they work for when they are not staff of the
    /// owner company.
    /// </summary>
    public class EngineerContainer
    {
        public TContact Engineer { get; private set; }
        public TCompany SubContractorCompany { get; private set; }

        public int EngineerID
        {
            get { return Engineer != null ? Engineer.ID : 0; }
        }

        public EngineerContainer(TContact engineer)
        {
            Engineer = engineer;
        }

        public EngineerContainer(TContact engineer, TCompany subContractorCompany)
        {
            Engineer = engineer;
            SubContractorCompany = subContractorCompany;
        }

        /// <summary>
        /// What is sent to the engineer's tablet: the engineer's contact syncs, less those
        /// flagged for deletion.
        /// </summary>
        public List<TContactSync> ContactSyncs
        {
            get { return Engineer.ContactSyncs; }
        }

        public List<TContactSync> ContactSyncsIncludingDeleted
        {
            get { return Engineer.ContactSyncsIncludingDeleted; }
        }

        public List<TContactSync> AddressContactSyncs
        {
            get { return Engineer.AddressContactSyncs; }
        }

        /// <summary>
        /// The certificates sent to the tablet that are not templates.
        /// </summary>
        public List<TContactSync> CertificateContactSyncs
        {
            get { return CertificateSyncs(false); }
        }

        /// <summary>
        /// The certificate templates sent to the tablet.
        /// </summary>
        public List<TContactSync> CertificateTemplatesContactSyncs
        {
            get { return CertificateSyncs(true); }
        }

        private List<TContactSync> CertificateSyncs(bool templates)
        {
            return ContactSyncs.FindAll(o => o.ForeignTable == TCertificateData.DatabaseTableName && o.ForeignID > 0 && IsTemplate(o.ForeignID) == templates);
        }

        // A certificate no longer in the database counts as neither.
        private static bool? IsTemplate(int certificateID)
        {
            try
            {
                return new TCertificateData(certificateID, TBase.eReadOptions.Any_USE_WITH_CARE).IsTemplate;
            }
            catch (Core.Exceptions.RecordNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Saves the syncs added or changed, and deletes the stored ones flagged for deletion
        /// (new ones flagged are just dropped), as a record saves its child lists.
        /// </summary>
        public void SaveContactSyncs()
        {
            foreach (TContactSync sync in ContactSyncsIncludingDeleted)
            {
                if (sync.SomethingChangedDeep && !sync.InMemoryDeleted)
                {
                    if (sync.AddNeeded())
                        sync.Add(false);
                    sync.Update();
                }

                if (sync.IsInDB() && sync.InMemoryDeleted)
                {
                    sync.Delete();
                }
            }
            Engineer.ContactSyncs_CACHED = false;
        }

        /// <summary>
        /// Drops the changes made since the syncs were read; they are read again when next asked
        /// for.
        /// </summary>
        public void CancelContactSync()
        {
            Engineer.ContactSyncs_CACHED = false;
        }
    }
}
