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
                // Either bound above zero turns the filter on. The other bound then keeps its
                // value, so a zero EndNumber limits matches to numbers no greater than zero.
                if (StartNumber > 0 || EndNumber > 0)
                {

                    return string.Format("Number >= {0} and Number <= {1}", StartNumber, EndNumber);

                }
                return string.Empty;
            }
        }

        public override TSearchCriteriaGroup GetGarroraSearchGroup()
        {
            TSearchCriteriaGroup Slist = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            if (StartNumber > 0 || EndNumber > 0)
            {

                // Both bounds are inclusive and always added together.
                Slist.Items.Add(new TSearchCriteriaItem("Number|(int)|CertificateNumber|Number", eSearchOperator.MORE_THAN_EQUAL_TO, StartNumber));
                Slist.Items.Add(new TSearchCriteriaItem("Number|(int)|CertificateNumber|Number", eSearchOperator.LESS_THAN_EQUAL_TO, EndNumber));

            }
            return Slist;

        }

        public override void Reset()
        {
            StartNumber = 0;
            EndNumber = 0;
        }

    }
}
