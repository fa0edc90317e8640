/*
 * Declares the searchable columns of the VCoverContract view as label|type|table|column strings;
 * every field names that view, so no joins are needed.
 */
using System.Data.SqlClient;

namespace Garrora.Search
{
    public class VCoverContractField : TSearchableFieldClass
    {
        public const string coverContractViewTable = "VCoverContract";
        [GarroraCanFilter]
        public const string ID = "ID|(int)|VCoverContract|ID";
        [GarroraCanFilter]
        public const string CompanyID = "CompanyID|(int)|VCoverContract|CompanyID";
        /// <summary>
        /// Member names and columns don't line up: ContractTypeClassificationID reads
        /// ContractTypeClassification, and ContractTypeClassification reads Description.
        /// </summary>
        [GarroraCanFilter]
        public const string ContractTypeClassificationID = "ContractTypeClassification|(int)|VCoverContract|ContractTypeClassification";
        [GarroraCanFilter]
        public const string ContractTypeClassification = "Description|(string)|VCoverContract|Description";
        [GarroraCanFilter]
        public const string StartDate = "StartDate|(datetime)|VCoverContract|StartDate";
        [GarroraCanFilter]
        public const string EndDate = "EndDate|(datetime)|VCoverContract|EndDate";



        public VCoverContractField()
        {
        }

    }
}
