/*
 * Filters certificates on three flags: Void and Verified as bindable booleans, and Complete as one
 * of "All", "Complete" or "Uncomplete" from CompleteValues. FilterDescription builds a phrase from
 * the selected flags in the order complete, verified, void. GetGarroraSearchGroup joins equality
 * criteria for Verified and Void with And, and adds a Complete criterion only for the two choices
 * other than "All". Reset clears both flags and returns the complete choice to "All", which
 * matches the fields' starting values.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Garrora.Search;
using System.Linq;

namespace WelviMex.Controls_and_Objects.Models
{
    public class VoidCompleteCertificateFilter : FilterBaseModel
    {
        private bool _isVoid = false;
        private bool _isVerified = false;
        /// <summary>
        /// A string other than "Complete" or "Uncomplete" adds no Complete criterion, but
        /// FilterDescription still shows it unless it is "All" or empty.
        /// </summary>
        private string _SelectedCompleteValue = "All";

        public bool IsVoid
        {
            get { return _isVoid; }
            set
            {
                _isVoid = value;
                RaisePropertyChanged("IsVoid");
            }
        }
        public bool IsVerified
        {
            get { return _isVerified; }
            set
            {
                _isVerified = value;
                RaisePropertyChanged("IsVerified");
            }
        }
        public string SelectedCompleteValue
        {
            get { return _SelectedCompleteValue; }
            set
            {
                _SelectedCompleteValue = value;
                RaisePropertyChanged("SelectedCompleteValue");
            }
        }


        /// <summary>
        /// Each read returns a new list, so changes made to a returned list are lost, and XmlIgnore
        /// keeps the options out of saved filters.
        /// </summary>
        [XmlIgnore]
        public List<string> CompleteValues
        {
            get
            {
                return new List<string> { "All", "Complete", "Uncomplete" };
            }
        }

        /// <summary>
        /// Builds text such as "is Complete Verified  and Void". The result is empty only when
        /// nothing is selected, and "All" for the complete value counts as nothing selected.
        /// </summary>
        public override string FilterDescription
        {
            get
            {
                bool isTextSet = false;
                string filterText = "is";
                if (string.IsNullOrEmpty(_SelectedCompleteValue) == false && SelectedCompleteValue != "All")
                {
                    // isTextSet is always false at this point, so only the else branch runs.
                    if (isTextSet == true)
                    {
                        filterText += ", " + SelectedCompleteValue + " ";
                    }
                    else
                    {
                        filterText += " " + SelectedCompleteValue + " ";
                        isTextSet = true;
                    }
                }
                if (IsVerified == true)
                {
                    if (isTextSet == true)
                    {

                        // After a complete value the text already ends in a space, so Verified is
                        // added without a leading one: "Complete" with Verified gives "is Complete
                        // Verified ".
                        filterText += "Verified ";
                    }
                    else
                    {
                        filterText += " Verified ";
                        isTextSet = true;
                    }
                }
                if (IsVoid == true)
                {
                    if (isTextSet == true)
                    {

                        filterText += " and Void";
                    }
                    else
                    {
                        // With nothing before it, Void alone gives "is Void". After Verified alone
                        // the result is "is Verified  and Void".
                        filterText += " Void";
                        isTextSet = true;
                    }
                }
                // An empty result lets FilterModel.FilterDescription leave this filter out of its
                // joined text, since it skips empty descriptions.
                if (isTextSet == false)
                    return "";
                return filterText;
            }
        }

        public override TSearchCriteriaGroup GetGarroraSearchGroup()
        {
            // The group always holds at least two items, so FilterModel.SearchCriteria never drops
            // it as empty.
            TSearchCriteriaGroup Slist = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            // Verified and Void are always added as criteria. With both unticked this limits
            // results to rows that are neither verified nor void, so it is never "any" for these
            // two.
            Slist.Items.Add(new TSearchCriteriaItem("Verified|(bool)|CertificateData|Verified|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, IsVerified));
            Slist.Items.Add(new TSearchCriteriaItem("Void|(bool)|CertificateData|Void|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, IsVoid));
            // The comparison is exact and case-sensitive, so "All", null or any other value leaves
            // Complete unrestricted.
            if (SelectedCompleteValue == "Complete")
            {
                Slist.Items.Add(new TSearchCriteriaItem("Complete|(bool)|CertificateData|Complete|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, true));
            }
            else if (SelectedCompleteValue == "Uncomplete")
            {
                Slist.Items.Add(new TSearchCriteriaItem("Complete|(bool)|CertificateData|Complete|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, false));
            }
            return Slist;
        }

        public override void Reset()
        {
            IsVoid = false;
            IsVerified = false;
            // Reset relies on "All" being the first item in CompleteValues.
            SelectedCompleteValue = CompleteValues.FirstOrDefault();
        }
    }
}
