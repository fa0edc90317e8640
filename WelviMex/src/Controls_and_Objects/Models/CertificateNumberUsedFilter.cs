/*
 * Filter model for certificate numbers by whether they are used. Type holds one of three fixed
 * strings. GetGarroraSearchGroup turns it into a bool condition on the Used field, and
 * FilterDescription turns it into display text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Garrora.Data;
using Garrora.Search;

namespace WelviMex.Controls_and_Objects.Models
{
    public class CertificateNumberUsedFilter : FilterBaseModel
    {
        
        #region Fields

        /// <summary>
        /// Defaults to "All", matching Reset, so a new filter adds no condition.
        /// </summary>
        private string _Type = "All";

        #endregion

        #region Constructors

        public CertificateNumberUsedFilter()
        {
            // These strings must match the comparisons in GetGarroraSearchGroup. "All" adds no
            // condition.
            this.Types = new List<string>(){ "All","Used","Unused" };            
        }      

        #endregion
  
        #region Properties

        public string Type
        {
            get
            {
                return _Type;
            }
            set
            {
                _Type = value;
                RaisePropertyChanged("Type");
            }
        }

        #endregion

        #region Collection related properties
        [XmlIgnore]
        public List<string> Types { get;  set; }
        #endregion
 
        #region Public override methods

        /// <summary>
        /// Never empty: the default gives "All Numbers" and "Unused" gives "Unused Numbers".
        /// </summary>
        public override string FilterDescription
        {
            get
            {
                return Type +" Numbers";
            }
        }

        #endregion

        /// <summary>
        /// Always returns a non-null AND group. The string comparisons are exact and
        /// case-sensitive, so any value other than "Used" or "Unused", such as "used" or null,
        /// leaves the group empty.
        /// </summary>
        public override TSearchCriteriaGroup GetGarroraSearchGroup()
        {
            var rGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

            if (this.Type == "Used")
            {
                rGroup.Items.Add(new TSearchCriteriaItem("Used|(bool)|CertificateNumber|Used",eSearchOperator.EQUALS,true));
            }
            else if (this.Type == "Unused")
            {
                rGroup.Items.Add(new TSearchCriteriaItem("Used|(bool)|CertificateNumber|Used", eSearchOperator.EQUALS, false));
            } // else do nothing all included.
         
            return rGroup;
        }

        /// <summary>
        /// Assigns through the property, so the change notification is raised.
        /// </summary>
        public override void Reset()
        {
            Type = "All";
        }
    }
}
