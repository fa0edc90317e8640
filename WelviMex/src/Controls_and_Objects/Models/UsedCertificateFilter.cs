/*
 * Filters certificates on whether they are used, using a fixed list of three choices. The
 * description is never empty, so FilterModel always includes it, for example "All Certs".
 */
using Garrora.Search;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace WelviMex.Controls_and_Objects.Models
{
    public class UsedCertificateFilter : FilterBaseModel, INotifyPropertyChanged
    {
        public string Type { get { return _Type; } set { _Type = value; RaisePropertyChanged("Type"); } }

        [XmlIgnore]
        public System.Collections.Generic.List<string> Types { get; set; }


        public override string FilterDescription
        {
            get
            {
                return Type + " Certs";
            }
        }

        private string _Type = "All";

        public UsedCertificateFilter()
        {
            Types = new List<string>() { "All", "Used", "Not Used" };
        }

        public override TSearchCriteriaGroup GetGarroraSearchGroup()
        {
            // "Used" adds a true item and "Not Used" a false item. "All" adds both, joined by OR,
            // so it matches either value. Any other Type leaves the group empty, and FilterModel
            // drops it.
            TSearchCriteriaGroup Slist = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            if (Type == "Used" || Type == "All")
            {
                Slist.Items.Add(new TSearchCriteriaItem("Certificate Used|(bool)|CertificateData|***VIRTUAL_ISUSED|CERTIFICATE_USED_DROPDOWN", eSearchOperator.EQUALS, true));
            }
            if (Type == "Not Used" || Type == "All")
            {
                Slist.Items.Add(new TSearchCriteriaItem("Certificate Used|(bool)|CertificateData|***VIRTUAL_ISUSED|CERTIFICATE_USED_DROPDOWN", eSearchOperator.EQUALS, false));
            }
            if (Type == "All")
            {
                Slist.LogicOperator = eSearchLogicOperator.OR;
            }
            return Slist;
        }

        public override void Reset()
        {
            // Resets to "Used", not to the "All" set by the field initializer, so a reset filter
            // is narrower than a new one.
            Type = "Used";
        }
    }
}
