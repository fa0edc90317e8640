/*
 * Training frequency, training duration and validity of a qualification, each as a period enum
 * plus a length; only the duration length is decimal, so it may be fractional.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IQualificationDates
    {
        TQualification.eTrainingFrequency TrainingCourseFrequencyPeriod { get; }
        TQualification.eTrainingDuration TrainingCourseDurationPeriod { get; }
        int TrainingCourseFrequencyLength { get; }
        decimal TrainingCourseDurationLength { get; }


        TQualification.eValidityPeriod ValidityPeriod { get; }
        int ValidityLength { get; }
    }
}
