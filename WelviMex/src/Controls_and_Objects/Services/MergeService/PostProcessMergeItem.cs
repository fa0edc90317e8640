using System;
using System.ComponentModel;
using Garrora.Data;
using WelviMex.Views.Sync;

namespace WelviMex.Controls_and_Objects.MergeService
{
    /// <summary>
    /// A company that a received certificate names and that was created on the device (its ID on
    /// the certificate is the device's negative ID). Before the certificate is merged the user,
    /// or the duplicate check, decides whether the device's company is kept or an existing
    /// company takes its place.
    /// </summary>
    public class PostProcessMergeItem : INotifyPropertyChanged
    {
        public enum eMergeStatus
        {
            None,
            KeepDevice,
            ReplaceWithExisting
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public PostProcessMergeItem(int certificateID, string certificateProperty, int originalPreviousAllocatedID, string originatorDBGUID)
        {
            CertificateID = certificateID;
            CertificateProperty = certificateProperty;
            OriginalPreviousAllocatedID = originalPreviousAllocatedID;
            OriginatorDBGUID = originatorDBGUID;
            DBObjectType = typeof(TCompany);
            DisplayText = certificateProperty;
        }

        /// <summary>
        /// The queued certificate that names this company.
        /// </summary>
        public int CertificateID { get; private set; }

        /// <summary>
        /// The certificate property that holds the company's ID (CompanyID or InstallationCompanyID).
        /// </summary>
        public string CertificateProperty { get; private set; }

        /// <summary>
        /// The ID the device gave the company, kept by the queued row as PreviouslyAllocatedID.
        /// </summary>
        public int OriginalPreviousAllocatedID { get; private set; }

        public string OriginatorDBGUID { get; private set; }

        public Type DBObjectType { get; private set; }

        private string _DisplayText;
        public string DisplayText
        {
            get { return _DisplayText; }
            set
            {
                _DisplayText = value;
                RaisePropertyChanged("DisplayText");
            }
        }

        public MergeDuplicateChecker<TCompany> DuplicateChecker { get; set; }

        public int PossibleDuplicates
        {
            get
            {
                if (DuplicateChecker == null || DuplicateChecker.Duplicates == null)
                    return 0;
                return DuplicateChecker.Duplicates.Count;
            }
        }

        /// <summary>
        /// The existing company that replaces the device's company (ReplaceWithExisting); 0 keeps the device's.
        /// </summary>
        public int OverrideReplaceID { get; set; }

        private eMergeStatus _MergeStatus;
        public eMergeStatus MergeStatus
        {
            get { return _MergeStatus; }
            set
            {
                _MergeStatus = value;
                RaisePropertyChanged("MergeStatus");
            }
        }

        private bool _ResolutionChosen;
        public bool ResolutionChosen
        {
            get { return _ResolutionChosen; }
            set
            {
                _ResolutionChosen = value;
                RaisePropertyChanged("ResolutionChosen");
            }
        }

        /// <summary>
        /// The company ID the merged certificate gets, once ProcessMergeItems has run.
        /// </summary>
        public int ResultID { get; set; }

        public void RaiseRefresh()
        {
            RaisePropertyChanged(string.Empty);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
