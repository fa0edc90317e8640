/*
 * Groups a list of filter models into one named filter set that can be saved. FilterDescription
 * and SearchCriteria both walk Filters in order, ask each filter for its text or criteria group,
 * and skip filters that give nothing. Reset, SetFilterDefault and GetFilter act on single entries.
 * Save and Load round-trip the whole object through XmlSerializer as a UTF-8 string.
 */
using Garrora.Data;
using Garrora.Search;
using Garrora;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;

namespace WelviMex.Controls_and_Objects.Models
{
    public class FilterModel
    {
        public string FilterName { get; set; }
        public string FilterDescription
        {
            get
            {
                string description = "";
                int count = 0;
                // Only filters with text count towards totalFilters, which picks the separators.
                // For A, B and C: after A, count is 1 and ", " is added; after B, count 2 equals
                // totalFilters-1 and " and " is added; after C nothing is added, giving "A, B and
                // C". Two filters give "A and B".
                List<FilterBaseModel> displayedFilters = Filters.FindAll(f => !string.IsNullOrEmpty(f.FilterDescription));
                int totalFilters = displayedFilters.Count;
                foreach (FilterBaseModel filter in displayedFilters)
                {
                    string fd = filter.FilterDescription;
                    if (string.IsNullOrWhiteSpace(fd) == false)
                    {
                        description += fd;
                        count++;
                        // Just made an 'and' statement which isn't translateble for everybody.. oh well it gets worked in for 3 right and then float back down
                        if ((totalFilters - 1) == count)
                        {
                            description += " and ";
                        }
                        else if (totalFilters > count)
                        {
                            description += ", ";
                        }
                    }
                }
                return description;
            }
        }

        public TSearchCriteriaGroup SearchCriteria
        {
            get
            {

                TSearchCriteriaGroup searchList = new TSearchCriteriaGroup();

                foreach (FilterBaseModel filter in Filters)
                {
                    // A filter that returns null or an empty group adds nothing, so a switched-off
                    // filter leaves no empty nested group.
                    TSearchCriteriaGroup searchCriteria = filter.GetGarroraSearchGroup();
                    if (searchCriteria != null && searchCriteria.Items.Count > 0)
                    {
                        searchList.Items.Add(searchCriteria);
                    }
                }
                // Returning null instead of an empty group tells callers there are no criteria at
                // all.
                if (searchList.Items.Count > 0)
                {
                    return searchList;
                }
                else
                {
                    return null;
                }
            }
        }


        public void Reset()
        {
            foreach (FilterBaseModel filter in Filters)
            {
                // Filters that are not displayed keep their current values through a reset.
                if (filter.IsDisplayed == true)
                {
                    filter.Reset();
                }
            }
        }

        /// <summary>
        /// Save serializes this list. Its order sets the order of the descriptions and the criteria
        /// groups.
        /// </summary>
        public List<FilterBaseModel> Filters { get; set; }

        public FilterModel(string name)
        {
            FilterName = name;

            Filters = new List<FilterBaseModel>();
        }

        public FilterModel() : this("")
        {

        }

        public void AddFilter(FilterBaseModel filter)
        {
            Filters.Add(filter);
        }
        public void SetFilterDefault<T>(string PropertyName, object value) where T : FilterBaseModel
        {
            // Matches the exact runtime type, so a subclass of T is not found. Only the first
            // match gets the default, and with no match the call does nothing.
            var defaultObject = Filters.Find(o => o.GetType() == typeof(T));
            if (defaultObject != null)
            {
                defaultObject.SetDefaultItem(PropertyName, value);
            }
        }

        public T GetFilter<T>() where T : FilterBaseModel
        {
            return Filters.Find(o => o.GetType() == typeof(T)) as T;
        }


        public string Save()
        {
            string result = "";

            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(FilterModel));

            using (MemoryStream ms = new MemoryStream())
            {
                serializer.Serialize(ms, this);

                // The XML is converted with UTF-8, so names and values keep every character
                // through a save and load.
                result = Encoding.UTF8.GetString(ms.ToArray());
            }

            return result;
        }

        public static FilterModel Load(string data)
        {
            try
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(FilterModel));
                // Any failure while reading, such as malformed XML, ends in the catch and yields
                // null, so the result must be checked.
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(data)))
                {
                    ms.Seek(0, SeekOrigin.Begin);
                    // XmlSerializer builds each object through its parameterless constructor, so
                    // constructor work such as the TemplateCategoryFilter query runs again on
                    // load.
                    return serializer.Deserialize(ms) as FilterModel;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Fetches the stored auxiliary data of the Filter kind for the current user's ID and the
        /// given name; it is returned as is, not turned into a FilterModel.
        /// </summary>
        public static TAuxiliaryData Find(string filtername)
        {
            return TAuxiliaryData.Get(TAuxiliaryData.eAuxiliaryDataType.Filter, TContext.Current.UserInfo.UserID, filtername);
        }

    }
}
