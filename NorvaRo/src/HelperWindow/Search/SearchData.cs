/*
 * Describes one reusable search: a base criteria group, an optional parameter group spliced in per
 * call, the columns to fetch and the record type to search. GetSearchResults changes SearchGroup
 * in place, so an instance carries its criteria between calls.
 */
using Garrora.Data.X;
using Garrora.Search;
using System;
using System.Collections.Generic;

namespace NorvaRo.HelperWindow.Search
{
    public class SearchData
    {
        public TSearchCriteriaGroup SearchGroup { get; set; }
        public TSearchCriteriaGroup SearchGroupParams { get; set; }

        public List<string> VisibleColumns { get; set; }

        public Type SearchType { get; set; }

        public string PrimaryDataField { get; set; }

        public string ParamFieldDescriptor { get; set; } = string.Empty;

        public SearchData()
        {
            VisibleColumns = new List<string>();
        }


        /// <summary>
        /// A value counts only if it is an int above 0 or a non-blank string; otherwise nothing is
        /// written and false comes back. Every parameter item whose Field equals fieldDescriptor
        /// exactly takes the value.
        /// </summary>
        public bool setSearchParam(object value, string fieldDescriptor)
        {
            bool foundValue = false;
            if (value is int)
            {
                if ((int)value > 0)
                {
                    foundValue = true;
                }
            }
            else if (value is string)
            {
                if (!string.IsNullOrWhiteSpace(value as string))
                {
                    foundValue = true;
                }
            }

            if (foundValue && SearchGroupParams != null)
            {
                foreach (TSearchCriteriaItem item in SearchGroupParams.Items)
                {
                    if (item.Field == fieldDescriptor)
                    {
                        item.Value = value;
                    }
                }
            }

            return foundValue;
        }

        public List<Garrora.Data.X.XBase> GetSearchResults(object param = null)
        {
            Garrora.Data.X.XBase searchType = Activator.CreateInstance(SearchType) as Garrora.Data.X.XBase;
        

            // Parameter items are stripped from SearchGroup first so that repeated calls don't
            // stack them. With param 42 they are set and re-added; with null or 0 the search runs
            // without them.
            if(SearchGroupParams != null)
            {
                foreach(var item in SearchGroupParams.Items)
                {
                    SearchGroup.Items.Remove(item);
                }
            }
            if (ParamFieldDescriptor != string.Empty && setSearchParam(param, ParamFieldDescriptor))
            {
                SearchGroup.Items.AddRange(SearchGroupParams.Items);
            }

            // Only XCompany and XAddress searches return rows; any other SearchType gives an empty
            // list.
            if (SearchType == typeof(XCompany))
            {
                return searchType.GetList<Garrora.Data.X.XCompany>(VisibleColumns, SearchGroup, "").ConvertAll(o => (Garrora.Data.X.XBase)o);
            }

            if (SearchType == typeof(XAddress))
            {
                return searchType.GetList<Garrora.Data.X.XAddress>(VisibleColumns, SearchGroup, "").ConvertAll(o => (Garrora.Data.X.XBase)o);
            }

            return new List<XBase>();

        }







    }
}
