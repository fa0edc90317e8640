/*
 * Filters certificates by an exact ShortCode chosen from a dropdown. LoadTypes builds the list
 * from verified templates and puts ShowAllString first, meaning no filter. Choosing it makes the
 * search group null.
 */
using Garrora;
using Garrora.Data;
using Garrora.Search;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelviMex.Controls_and_Objects.Models
{
    public class TypeCertificateFilter : FilterBaseModel
    {

        private const string ShowAllString = "Show All Types";
        private string _Type = ShowAllString;


        public string Type { get { return _Type; } set { _Type = value; RaisePropertyChanged("Type"); } }

        [XmlIgnore]
        public List<string> Types { get; set; }


        public override string FilterDescription
        {
            get
            {
                string Filtertext = "";
                if (Type != ShowAllString)
                {
                    Filtertext = "Certifcates of type " + Type;
                }
                return Filtertext;

            }
        }

        /// <summary>
        /// Types stays null until LoadTypes is called; XmlSerializer needs this parameterless
        /// constructor.
        /// </summary>
        public TypeCertificateFilter()
        {

        }

        public TypeCertificateFilter(List<TVerifiedTemplate> types)
        {
            LoadTypes(types);
        }

        public void LoadTypes(List<Garrora.Data.TVerifiedTemplate> types)
        {
            Types = new List<string>();
            // Templates with a null or empty ShortCode are skipped; duplicates are kept as given.
            foreach (TVerifiedTemplate type in types)
            {
                if (string.IsNullOrEmpty(type.ShortCode) == false)
                {
                    Types.Add(type.ShortCode);
                }
            }
            // Inserted after the loop so the sentinel sits at index 0 whatever the template order.
            Types.Insert(0, ShowAllString);
        }

        public override TSearchCriteriaGroup GetGarroraSearchGroup()
        {
            if (string.IsNullOrEmpty(Type) == false && Type != ShowAllString)
            {
                return new TSearchCriteriaGroup(eSearchLogicOperator.AND) { Items = { new TSearchCriteriaItem("Certificate Type|(string)|CertificateData|ShortCode", eSearchOperator.EQUALS, Type), } };
            }
            else
            {
                return null;
            }

        }

        public override void Reset()
        {
            // Setting the sentinel empties both the description and the criteria.
            Type = ShowAllString;
        }

    }
}
