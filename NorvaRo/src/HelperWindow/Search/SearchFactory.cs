/*
 * Builds, once in the static constructor, the named searches that lookup fields use, keyed by name
 * in SEARCHES. The SearchData objects are shared, so the criteria that GetSearchResults writes
 * into them carry over between lookups.
 */
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Search;
using System.Collections.Generic;

namespace NorvaRo.HelperWindow.Search
{
    public class SearchFactory
    {
        public static Dictionary<string, SearchData> SEARCHES;
        
        static SearchFactory()
        {
            SEARCHES = new Dictionary<string, SearchData>();


            // OR-ing Customer equal to true with Customer equal to false matches companies with
            // either flag value.
            TSearchCriteriaGroup customerSearch = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
            customerSearch.Items.Add(new TSearchCriteriaItem("Customer|(bool)|Company|Customer|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, true));
            customerSearch.Items.Add(new TSearchCriteriaItem("Customer|(bool)|Company|Customer|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, false));
            SearchData companyLookupSearch = new SearchData() { SearchGroup = customerSearch };
            companyLookupSearch.SearchType = typeof(XCompany);
            companyLookupSearch.PrimaryDataField = "DisplayName";
            companyLookupSearch.VisibleColumns.AddRange(new List<string> { "ID", "DisplayName" });

            SEARCHES.Add("CompanyLookup", companyLookupSearch);


            TSearchCriteriaGroup currentAddress = new TSearchCriteriaGroup();
            TSearchCriteriaGroup param1 = new TSearchCriteriaGroup();
            // GetSearchResults overwrites this 0 with the caller's ID. It adds both parameter
            // items to the address search only when that ID is above 0.
            param1.Items.Add(new TSearchCriteriaItem("ForeignID|(int)|Address|ForeignID", eSearchOperator.EQUALS, 0));
            param1.Items.Add(new TSearchCriteriaItem("ForeignTable|(string)|Address|ForeignTable", eSearchOperator.EQUALS, TCompany.DatabaseTableName));

            currentAddress.Items.Add(new TSearchCriteriaItem("CurrentVersion|(bool)|Address|CurrentVersion", eSearchOperator.EQUALS, true));


            SearchData searchData = new SearchData() { SearchGroup = currentAddress, SearchGroupParams = param1 };
            searchData.SearchType = typeof(XAddress);
            // Must match the ForeignID item's Field string exactly, since setSearchParam compares
            // the two with ==.
            searchData.ParamFieldDescriptor = "ForeignID|(int)|Address|ForeignID";
            searchData.PrimaryDataField = "DescriptionAndAddressOneLine";
            // Address rows show only CompanyName, while DescriptionAndAddressOneLine is the field
            // used as the primary text.
            searchData.VisibleColumns.AddRange(new List<string> { "CompanyName" });

            SEARCHES.Add("AddressLookup", searchData);


            TSearchCriteriaGroup ownerCompanySearch = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
            // TOwnerCompany.GetID() is read once, when the static constructor runs, and stays
            // fixed for every later lookup.
            ownerCompanySearch.Items.Add(new TSearchCriteriaItem("ID|(int)|Company|ID", eSearchOperator.EQUALS, TOwnerCompany.GetID()));
            SearchData ownerCompany = new SearchData() { SearchGroup = ownerCompanySearch };
            ownerCompany.SearchType = typeof(XCompany);
            ownerCompany.PrimaryDataField = "DisplayName";
            ownerCompany.VisibleColumns.AddRange(new List<string> { "ID", "DisplayName" });

            SEARCHES.Add("OwnerCompanyLookup", ownerCompany);

        }
    }
}
