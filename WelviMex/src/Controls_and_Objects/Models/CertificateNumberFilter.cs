/*
 * Filters certificates by an inclusive range on Number. StartNumber and EndNumber are bindable
 * properties that raise change notifications. FilterDescription turns them into display text, and
 * GetGarroraSearchGroup turns the same bounds into And-joined criteria on the CertificateNumber
 * Number field. Reset puts both back to zero, which switches the filter off.
 */
using Garrora.Search;
using System.ComponentModel;

namespace WelviMex.Controls_and_Objects.Models
{
    public class CertificateNumberFilter : FilterBaseModel, INotifyPropertyChanged
    {
        private int _StartNumber = 0;
        private int _EndNumber = 0;

        public int StartNumber { get { return _StartNumber; } set { _StartNumber = value; RaisePropertyChanged("StartNumber"); } }
        public int EndNumber { get { return _EndNumber; } set { _EndNumber = value; RaisePropertyChanged("EndNumber"); } }

        public override string FilterDescription
        {
            get
            {
                // Either bound above zero turns the filter on. An EndNumber left at zero sets no
                // upper bound.
                if (StartNumber > 0 || EndNumber > 0)
                {

                    // StartNumber appears even when it is zero, so Start 0 with End 50 gives
                    // "Number >= 0 and Number <= 50".
                    return EndNumber > 0 ? string.Format("Number >= {0} and Number <= {1}", StartNumber, EndNumber) : string.Format("Number >= {0}", StartNumber);

                }
                return string.Empty;
            }
        }

        public override TSearchCriteriaGroup GetGarroraSearchGroup()
        {
            TSearchCriteriaGroup Slist = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            if (StartNumber > 0 || EndNumber > 0)
            {

                // Both bounds are inclusive. An EndNumber left at zero adds no upper bound.
                Slist.Items.Add(new TSearchCriteriaItem("Number|(int)|CertificateNumber|Number", eSearchOperator.MORE_THAN_EQUAL_TO, StartNumber));
                if (EndNumber > 0)
                {
                    Slist.Items.Add(new TSearchCriteriaItem("Number|(int)|CertificateNumber|Number", eSearchOperator.LESS_THAN_EQUAL_TO, EndNumber));
                }

            }
            // With neither bound above zero this group has no items but is not null, and
            // FilterModel.SearchCriteria leaves such empty groups out.
            return Slist;

        }

        public override void Reset()
        {
            StartNumber = 0;
            EndNumber = 0;
        }

    }
}
