using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;
using Garrora.Data_Classes.X.Interfaces;
using NorvaRo;
using WelviMex.Views.Sync;
using static Garrora.Skynet.Merge;

namespace WelviMex.Controls_and_Objects.MergeService
{
    public delegate void OnMergeFinished(SyncReport<CertificateMergeData> report);

    /// <summary>
    /// Accepts certificates received from devices into the office database (ApplicationModel.MergeService).
    /// </summary>
    public class CertificateMergeService
    {
        /// <summary>
        /// Merges one queued certificate with no questions: the companies the device created are kept.
        /// </summary>
        public SyncReport<CertificateMergeData> MergeCertificate(TCertificateData queuedCert)
        {
            var report = new SyncReport<CertificateMergeData>();
            var item = new CertificateMergeData(queuedCert);

            item.AutoMergeItems.AddRange(item.ManualMergeItems);
            item.ManualMergeItems.Clear();
            item.ProcessMergeItems();
            item.MergeCertificate();
            item.FinaliseTopLevelMergeData();
            AddToReport(report, item);

            return report;
        }

        /// <summary>
        /// Merges the chosen received certificates. Companies with no duplicates are kept and
        /// merged straight away; where a device's company may duplicate an existing one the merge
        /// window asks which to keep. onFinished gets the report once all is done.
        /// </summary>
        public void MergeCertificates(List<IXCertificateData> certificates, OnMergeFinished onFinished)
        {
            var report = new SyncReport<CertificateMergeData>();
            var items = new List<CertificateMergeData>();

            foreach (var cert in certificates)
            {
                try
                {
                    cert.MergeStatus = TCertificateData.eMergingStatus.Working;
                    items.Add(new CertificateMergeData(new TCertificateData(cert.ID, TBase.eReadOptions.Any_USE_WITH_CARE)));
                }
                catch (Exception ex)
                {
                    cert.MergeStatus = TCertificateData.eMergingStatus.Error;
                    report.AddOverallError(ex.Message);
                }
            }

            if (items.Count == 0)
            {
                onFinished?.Invoke(report);
                return;
            }

            var window = new MergeConflict2(report);
            window.OnWindowReadyToShow += (show, w) =>
            {
                if (show)
                    w.ShowDialog();

                foreach (var cert in certificates)
                {
                    if (report.SuccessObjects.Any(o => o.CertificateID == cert.ID))
                        cert.MergeStatus = TCertificateData.eMergingStatus.Complete;
                    else if (report.ErrorObjects.Any(o => o.Item1.CertificateID == cert.ID))
                        cert.MergeStatus = TCertificateData.eMergingStatus.Error;
                    else if (cert.MergeStatus == TCertificateData.eMergingStatus.Working)
                        cert.MergeStatus = TCertificateData.eMergingStatus.None;
                }

                onFinished?.Invoke(report);
            };
            window.Init(items);
        }

        private static void AddToReport(SyncReport<CertificateMergeData> report, CertificateMergeData item)
        {
            if (item.Result != eUnqueueResult.Error)
                report.AddSuccess(item);
            else
                report.AddError(item, item.ErrorMessage);
        }
    }
}
