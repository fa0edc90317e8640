/*
 * Offers a template category dropdown filled from CertificateData and filters on an exact category
 * match. The ShowAllString entry heads the list and means no filter. While it, or an empty value,
 * is selected, both the description and the search group are empty.
 */
using Garrora.Data;
using Garrora.Search;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace WelviMex.Controls_and_Objects.Models
{
    public class TemplateCategoryFilter : FilterBaseModel, INotifyPropertyChanged
    {
        private const string ShowAllString = "Show All Categories";
        private string _Category = ShowAllString;

        public string Category { get { return _Category; } set { _Category = value; RaisePropertyChanged("Category"); } }

        /// <summary>
        /// Kept out of the XML, so a loaded filter gets its list from the constructor query, not
        /// from saved data.
        /// </summary>
        [XmlIgnore]
        public List<string> Categorys { get; set; }


        public override string FilterDescription
        {
            get
            {
                string Filtertext = "";
                if (Category != ShowAllString & string.IsNullOrEmpty(Category) == false)
                {
                    Filtertext = "Template Category is " + Category;
                }
                return Filtertext;
            }
        }

        public TemplateCategoryFilter()
        {
            // Runs a database query each time an instance is created, including when XmlSerializer
            // creates one during FilterModel.Load.
            RefreshDropDowns();
        }

        public void RefreshDropDowns()
        {
            string sql = Garrora.Data.Sql.Format("Select Distinct TemplateCategory From CertificateData Where IsTemplate = {true} {!dad}", new object[] { });
            // The sentinel goes in first so it is the top entry, ahead of the queried categories.
            Categorys = new List<string>() { ShowAllString };
            Categorys.AddRange(Garrora.Data.Sql.ExecuteSQLGetStringList(sql, 1));
        }

        public override TSearchCriteriaGroup GetGarroraSearchGroup()
        {
            if (string.IsNullOrEmpty(Category) == false && Category != ShowAllString)
            {
                return new TSearchCriteriaGroup(eSearchLogicOperator.AND) { Items = { new TSearchCriteriaItem("Template Category|(string)|CertificateData|TemplateCategory", eSearchOperator.EQUALS, Category), } };
            }
            else
            {
                return null;
            }

        }

        public override void Reset()
        {
            Category = ShowAllString;
        }

    }
}
