/*
 * Filters certificates by the order reference they were created from. While OrderRef is non-empty,
 * FilterDescription shows it and GetGarroraSearchGroup sends it as one LIKE criterion on
 * CreatedFromOrderNumber. Reset empties it, which turns the filter off.
 */
using Garrora.Search;
using System.ComponentModel;

namespace WelviMex.Controls_and_Objects.Models
{
    public class CertificateNumberOrderRefFilter : FilterBaseModel, INotifyPropertyChanged
    {
        private string _OrderRef = string.Empty;

        public string OrderRef { get { return _OrderRef; } set { _OrderRef = value; RaisePropertyChanged("OrderRef"); } }

        public override string FilterDescription
        {
            get
            {
                // LIKE does a substring match, so the description says "like" rather than
                // "is".
                if (string.IsNullOrEmpty(OrderRef) == false)
                {
                    return "Order Ref is like " + OrderRef;
                }
                return string.Empty;
            }
        }

        public override TSearchCriteriaGroup GetGarroraSearchGroup()
        {
            TSearchCriteriaGroup Slist = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            // Only null and empty are treated as unset, so a whitespace-only OrderRef is still
            // sent as a criterion. Otherwise the group comes back with no items rather than null.
            if (string.IsNullOrEmpty(OrderRef) == false)
            {
                Slist.Items.Add(new TSearchCriteriaItem("CreatedFromOrderNumber|(string)|CertificateNumber|CreatedFromOrderNumber", eSearchOperator.LIKE, OrderRef));
            }
            return Slist;

        }

        public override void Reset()
        {
            OrderRef = string.Empty;
        }

    }
}
