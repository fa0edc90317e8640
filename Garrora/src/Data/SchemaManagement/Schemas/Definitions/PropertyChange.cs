
/*
 * Defines the PropertyChange table for TPropertyChange as a fixed list of twenty-two nullable
 * columns. It has no constraint, no extra indexes and no IsUsedBySync override.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class PropertyChange : TableSchemaBase
    {
        #region Constructors

        public PropertyChange() : base(typeof(TPropertyChange))
        { }

        #endregion
        #region Public Methods

        /// <summary>
        /// SerialisedCondition is varbinary(MAX), so it holds bytes rather than text, of any length
        /// up to SQL Server's 2 GB limit. TargetToNumber and TargetToNumber2 keep two decimals, so
        /// 4.999 is stored as 5.00. The paired date and number target columns are separate nullable
        /// values, and nothing in this schema links them.
        /// </summary>
        public override string[,] Columns
        {
            get 
            {
                return new string[,] 
                { 
                      {"[PropertyName]", "[nvarchar](255) NULL"}
                    , {"[PropertyType]", "[nvarchar](255) NULL"}
                    , {"[DisplayName]", "[nvarchar](255) NULL"}
                    , {"[BaseObject]", "[nvarchar](255) NULL"}
                    , {"[UseChanges]", "[bit] NULL"}
                    , {"[Editable]", "[bit] NULL"}
                    , {"[IsClassification]", "[bit] NULL"}
                    , {"[ClassificationID]", "[int] NULL"}
                    , {"[ClassificationToID]", "[int] NULL"}
                    , {"[DateTargetTo]", "[datetime] NULL"}
                    , {"[TargetToText]", "[nvarchar](255) NULL"}
                    , {"[SerialisedCondition]", "[varbinary](MAX) NULL"}
                    , {"[IsActionList]", "[bit] NULL"}
                    , {"[ActionListParentType]", "[nvarchar](255) NULL"}
                    , {"[ActionListQuestionLinkID]", "[int] NULL"}
                    , {"[TargetToActionListAnswerLinkID]", "[int] NULL"}
                    , {"[IsPCNV2]", "[bit] NULL"}
                    , {"[TargetToNumber]", "[decimal](18,2) NULL"}
                    , {"[TargetToNumber2]", "[decimal](18,2) NULL"}
                    , {"[DateTargetTo2]", "[datetime] NULL"}
                    , {"[Operator]", "[nvarchar](255) NULL"}
                    , {"[ActionListTemplateID]", "[int] NULL"}
                }; 
            }
        }
        #endregion
    }
}
