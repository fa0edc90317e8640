/*
 * Filter model that restricts results to one template short code. The list of choices is built
 * from verified templates, with a sentinel string at the head. Choosing the sentinel means no
 * restriction, so the description is empty and no search group is produced. Reset returns to the
 * sentinel.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Garrora.Data;
using Garrora.Search;

namespace WelviMex.Controls_and_Objects.Models
{
    public class CertificateNumberPrefixFilter : FilterBaseModel
    {
        #region Fields

        /// <summary>
        /// The sentinel is shared by the choice list, the default Type, FilterDescription,
        /// GetGarroraSearchGroup and Reset.
        /// </summary>
        private const string ShowAllString = "Show All Types";
        private string _Type = ShowAllString;

        #endregion

        #region Constructors

        /// <summary>
        /// With this constructor Types stays null.
        /// </summary>
        public CertificateNumberPrefixFilter()
        {
        }

        /// <summary>
        /// Templates with a null or empty ShortCode are skipped and duplicates are kept. The
        /// sentinel is inserted after the loop so it lands first: codes "EIC", "", "MW" give ["Show
        /// All Types", "EIC", "MW"].
        /// </summary>
        public CertificateNumberPrefixFilter(List<TVerifiedTemplate> types)
        {
            Types = new List<string>();

            foreach (TVerifiedTemplate template in types)
            {
                if (!string.IsNullOrEmpty(template.ShortCode))
                {
                    Types.Add(template.ShortCode);
                }
            }

            Types.Insert(0, ShowAllString);
        }

        #endregion

        #region Properties

        public string Type
        {
            get { return _Type; }
            set
            {
                _Type = value;
                RaisePropertyChanged("Type");
            }
        }

        #endregion

        #region Collection related properties

        /// <summary>
        /// XmlSerializer skips the choice list, so only Type is written.
        /// </summary>
        [XmlIgnore]
        public List<string> Types { get; set; }

        #endregion

        #region Public override methods

        public override string FilterDescription
        {
            get
            {
                var description = string.Empty;

                if (Type != ShowAllString)
                {
                    description = "Prefix is " + Type;
                }

                return description;
            }
        }

        #endregion

        /// <summary>
        /// Returns null instead of an empty group when Type is null, empty or the sentinel, so
        /// callers must handle null.
        /// </summary>
        public override TSearchCriteriaGroup GetGarroraSearchGroup()
        {
            if (!string.IsNullOrEmpty(this.Type) && this.Type != ShowAllString)
            {
                var group = new TSearchCriteriaGroup(eSearchLogicOperator.AND)
                {
                    Items = {new TSearchCriteriaItem("Short Code|(string)|_VERIFIEDTEMPLATE_VerifiedTemplate|ShortCode", eSearchOperator.EQUALS, this.Type)}
                };

                return group;
            }

            return null;
        }

        public override void Reset()
        {
            Type = ShowAllString;
        }
    }
}
