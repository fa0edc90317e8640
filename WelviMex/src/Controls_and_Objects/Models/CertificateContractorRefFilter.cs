/*
 * Filter model that turns a contractor reference into a search condition. ContractorRef is read by
 * both FilterDescription and GetGarroraSearchGroup, and neither produces anything when it is null
 * or empty. Reset puts it back to empty.
 */
using System.ComponentModel;

namespace WelviMex.Controls_and_Objects.Models
{
    public class CertificateContractorRefFilter : FilterBaseModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts empty, so a new filter has no description and adds no condition.
        /// </summary>
        private string _ContractorRef = string.Empty;

        public string ContractorRef
        {
            get { return _ContractorRef; }
            // RaisePropertyChanged is called on every assignment, even when the value does not
            // change.
            set { _ContractorRef = value; RaisePropertyChanged("ContractorRef"); }
        }

        #region Properties

        public override string FilterDescription
        {
            get
            {
                if (!string.IsNullOrEmpty(ContractorRef))
                    return "Contractor Ref is like " + ContractorRef;

                else
                    return string.Empty;
            }
        }

        #endregion

        /// <summary>
        /// Always returns a non-null AND group, which holds no items when ContractorRef is null or
        /// empty.
        /// </summary>
        public override Garrora.Search.TSearchCriteriaGroup GetGarroraSearchGroup()
        {
            var rGroup = new Garrora.Search.TSearchCriteriaGroup(Garrora.Search.eSearchLogicOperator.AND);

            // The match is a substring match (LIKE), which is why the description says
            // "is like".
            if (!string.IsNullOrEmpty(ContractorRef))
                rGroup.Items.Add(new Garrora.Search.TSearchCriteriaItem("Contractor Reference|(string)|CertificateData|ContractorReference", Garrora.Search.eSearchOperator.LIKE, ContractorRef));

            return rGroup;
        }

        /// <summary>
        /// Assigning through the property, not the field, also calls RaisePropertyChanged.
        /// </summary>
        public override void Reset()
        {
            ContractorRef = string.Empty;
        }
    }
}
