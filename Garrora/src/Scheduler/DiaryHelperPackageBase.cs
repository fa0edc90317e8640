/*
 * Pairs a list of diary records with the field names that build each appointment's title.
 */
namespace Garrora.Scheduler
{
    public class DiaryHelperPackageBase
    {
        public string[] DisplayFields { get; set; }
    }
}
