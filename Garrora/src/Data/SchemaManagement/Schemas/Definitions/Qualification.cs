/*
 * Declares the qualification table bound to TQualification. It holds regulation, accrediting and
 * training company IDs, a title and references, validity and training-course period and length
 * values, and an IsFGas flag.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Qualification : TableSchemaBase
    {
        public Qualification()
            : base(typeof(TQualification))
        {
        }

        /// <summary>
        /// Periods and lengths are ints, except TrainingCourseDurationLength, which is
        /// decimal(18,2), so a value such as 1.5 fits there but not in the others.
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[RegulationID]" ,"[int] NULL"},
					{ "[Title]" ,"[nvarchar](255) NULL"},
					{ "[Reference]" ,"[nvarchar](255) NULL"},
					{ "[AcreditingCompanyID]" ,"[int] NULL"},
					{ "[ValidityPeriod]" ,"[int] NULL"},
					{ "[ValidityLength]" ,"[int] NULL"},
					{ "[TrainingCompanyID]" ,"[int] NULL"},
					{ "[TrainingCourseFrequencyPeriod]" ,"[int] NULL"},
					{ "[TrainingCourseDurationPeriod]" ,"[int] NULL"},
					{ "[TrainingCourseFrequencyLength]" ,"[int] NULL"},
					{ "[TrainingCourseDurationLength]" ,"[decimal](18,2) NULL"},
					{ "[TrainingReference]" ,"[nvarchar](255) NULL"},
					{ "[IsFGas]" ,"[bit] NULL"},
                };
    }
}
