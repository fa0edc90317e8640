/*
 * Declares the qualification level table bound to TQualificationLevel, with a description,
 * qualification ID, ordering value, training-course and validity period and length values, a
 * training reference and a training company ID.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class QualificationLevel : TableSchemaBase
    {
        public QualificationLevel()
            : base(typeof(TQualificationLevel))
        {
        }

        /// <summary>
        /// [Order] is bracketed because ORDER is reserved in T-SQL, and its decimal(18,2) type
        /// takes values such as 1.25.
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[Description]" ,"[nvarchar](255) NULL"},
					{ "[QualificationID]" ,"[int] NULL"},
					{ "[Order]" ,"[decimal](18,2) NULL"},
					{ "[TrainingCourseFrequencyPeriod]" ,"[int] NULL"},
					{ "[TrainingCourseDurationPeriod]" ,"[int] NULL"},
					{ "[TrainingCourseFrequencyLength]" ,"[int] NULL"},
					{ "[TrainingCourseDurationLength]" ,"[decimal](18,2) NULL"},
					{ "[ValidityPeriod]" ,"[int] NULL"},
					{ "[ValidityLength]" ,"[int] NULL"},
					{ "[TrainingReference]" ,"[nvarchar](255) NULL"},
					{ "[TrainingCompanyID]" ,"[int] NULL"},
                };
    }
}
