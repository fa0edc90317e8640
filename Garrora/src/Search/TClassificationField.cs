/*
 * Declares the filterable field strings for classification searches, each packing a caption, a
 * bracketed type tag, a table alias and a column, separated by pipes. The nested
 * ClassificationTable field names the joined alias that TClassificationSearch adds.
 */
namespace Garrora.Search
{
    public class TClassificationField : TSearchableFieldClass
    {
        public const string classificationTable = "Classification";
        public const string classificationTableTable = "_Classification_ClassificationTable";
        [GarroraCanFilter]
        public const string ParentID = "ParentID|(int)|" + classificationTable + "|ParentID";
        [GarroraCanFilter]
        public const string Description = "Description|(string)|" + classificationTable + "|Description";
        /// <summary>
        /// Carries no GarroraCanFilter attribute, unlike the fields around it.
        /// </summary>
        public const string ClassificationType = "ClassificationType|(string)|" + classificationTable + "|ClassificationType";
        public class ClassificationTable
        {
            [GarroraCanFilter]
            public const string TableName = "TableName|(string)|" + classificationTableTable + "|TableName";
        }
    }
}
