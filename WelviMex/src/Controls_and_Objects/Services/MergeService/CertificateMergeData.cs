using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;
using Garrora.Skynet;
using Garrora.Utilities;
using static Garrora.Skynet.Merge;

namespace WelviMex.Controls_and_Objects.MergeService
{
    /// <summary>
    /// One certificate received from a device (a queued TCertificateData) on its way into the
    /// office database. The companies the device created for it become merge items: each is
    /// either kept (unqueued as a new company) or replaced by an existing company, then the
    /// certificate is unqueued pointing at the chosen companies.
    /// </summary>
    public class CertificateMergeData
    {
        private Merge _Merge;

        public CertificateMergeData(TCertificateData queuedCertificate)
        {
            QueuedCertificate = queuedCertificate;
            CertificateID = queuedCertificate.ID;
            OriginatorDBGUID = queuedCertificate.OriginatorDBGUID;
            Result = eUnqueueResult.Unknown;
            ManualMergeItems = new List<PostProcessMergeItem>();
            AutoMergeItems = new List<PostProcessMergeItem>();
            DeviceAddressIDs = new Dictionary<string, int>();

            // A negative ID is a record the device created; its queued copy holds that ID as
            // PreviouslyAllocatedID.
            if (queuedCertificate.CompanyID < 0)
                ManualMergeItems.Add(new PostProcessMergeItem(CertificateID, "CompanyID", queuedCertificate.CompanyID, OriginatorDBGUID));
            if (queuedCertificate.InstallationCompanyID < 0)
                ManualMergeItems.Add(new PostProcessMergeItem(CertificateID, "InstallationCompanyID", queuedCertificate.InstallationCompanyID, OriginatorDBGUID));
            if (queuedCertificate.AddressID < 0)
                DeviceAddressIDs.Add("AddressID", queuedCertificate.AddressID);
            if (queuedCertificate.InstallationAddressID < 0)
                DeviceAddressIDs.Add("InstallationAddressID", queuedCertificate.InstallationAddressID);
        }

        public TCertificateData QueuedCertificate { get; private set; }
        public int CertificateID { get; private set; }
        public string OriginatorDBGUID { get; private set; }

        /// <summary>
        /// Items with possible duplicates, left for the user to resolve.
        /// </summary>
        public List<PostProcessMergeItem> ManualMergeItems { get; private set; }

        /// <summary>
        /// Items with no duplicates, which keep the device's company.
        /// </summary>
        public List<PostProcessMergeItem> AutoMergeItems { get; private set; }

        /// <summary>
        /// The certificate's address properties that hold an address the device created.
        /// </summary>
        public Dictionary<string, int> DeviceAddressIDs { get; private set; }

        public int Conflicts
        {
            get { return ManualMergeItems.Count(o => o.PossibleDuplicates > 0); }
        }

        public eUnqueueResult Result { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The ID of the certificate after the merge (the original's, or the queued one's when it had none).
        /// </summary>
        public int MergedCertificateID { get; private set; }

        public string CertificateReference
        {
            get { return QueuedCertificate.CertificateReference; }
        }

        private Merge Merger
        {
            get
            {
                if (_Merge == null)
                    _Merge = new Merge(null, dmc => { return MessageBoxes.MessageDisplayDelegate(dmc); });
                return _Merge;
            }
        }

        private Dictionary<string, int> PropertyResults = new Dictionary<string, int>();

        /// <summary>
        /// Applies each item's resolution: an existing company is taken as it is, else the
        /// device's company is unqueued. Then the device's addresses are unqueued, moved to the
        /// chosen company where they belonged to a device company.
        /// </summary>
        public void ProcessMergeItems()
        {
            PropertyResults.Clear();
            try
            {
                var companyIDs = new Dictionary<int, int>();
                foreach (var item in AutoMergeItems.Concat(ManualMergeItems))
                {
                    if (item.MergeStatus == PostProcessMergeItem.eMergeStatus.ReplaceWithExisting && item.OverrideReplaceID > 0)
                        item.ResultID = item.OverrideReplaceID;
                    else
                        item.ResultID = UnqueueDeviceRecord<TCompany>(item.OriginalPreviousAllocatedID, TCompany.DatabaseTableName, null);

                    if (item.ResultID != 0)
                    {
                        companyIDs[item.OriginalPreviousAllocatedID] = item.ResultID;
                        PropertyResults[item.CertificateProperty] = item.ResultID;
                    }
                }

                foreach (var address in DeviceAddressIDs)
                {
                    var options = new MergeObjectPreAddOptions();
                    options.PreMergeCallback = o =>
                    {
                        TAddress queuedAddress = (TAddress)o;
                        int companyID;
                        if (queuedAddress.ForeignTable == TCompany.DatabaseTableName && companyIDs.TryGetValue(queuedAddress.ForeignID, out companyID))
                            queuedAddress.ForeignID = companyID;
                    };
                    int addressID = UnqueueDeviceRecord<TAddress>(address.Value, TAddress.DatabaseTableName, options);
                    if (addressID != 0)
                        PropertyResults[address.Key] = addressID;
                }
            }
            catch (Exception ex)
            {
                Result = eUnqueueResult.Error;
                ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Unqueues the certificate with the company and address IDs from ProcessMergeItems.
        /// </summary>
        public void MergeCertificate()
        {
            if (Result == eUnqueueResult.Error)
                return;

            try
            {
                var options = new MergeObjectPreAddOptions();
                foreach (var result in PropertyResults)
                    options.PropertyValues[result.Key] = result.Value;

                eUnqueueResult res = eUnqueueResult.Unknown;
                var ids = Merger.Unqueue<TCertificateData>(CertificateID, ref res, null, false, options);
                MergedCertificateID = ids.Item1;
                // Unqueue leaves the result unset when the certificate is no longer queued or its
                // original is itself queued: nothing was merged.
                Result = res == eUnqueueResult.Unknown ? eUnqueueResult.Rejected : res;
            }
            catch (Exception ex)
            {
                Result = eUnqueueResult.Error;
                ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Records the acceptance in the merged certificate's history.
        /// </summary>
        public void FinaliseTopLevelMergeData()
        {
            if (Result == eUnqueueResult.Error || Result == eUnqueueResult.Rejected || MergedCertificateID <= 0)
                return;

            try
            {
                TCertificateHistory.Write(MergedCertificateID, "Accepted from a device (" + Result + ")", TCertificateHistory.eCertificateHistoryType.Accepted);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Unqueues the queued copy of a record the device created and returns the ID it now
        /// has; a record already unqueued by an earlier merge gives its ID; 0 when none is found.
        /// </summary>
        private int UnqueueDeviceRecord<T>(int previouslyAllocatedID, string table, MergeObjectPreAddOptions options) where T : TBase, new()
        {
            int queuedID = TBase.GetQueuedIDForPreviouslyAllocatedID(previouslyAllocatedID, table, OriginatorDBGUID);
            if (queuedID > 0)
            {
                eUnqueueResult res = eUnqueueResult.Unknown;
                var ids = Merger.Unqueue<T>(queuedID, ref res, null, false, options);
                if (ids.Item1 > 0)
                    return ids.Item1;
            }
            return TBase.GetIDForPreviouslyAllocatedID(previouslyAllocatedID, table, OriginatorDBGUID);
        }
    }
}
