/*
 * Describes one column offered for matching duplicate records, with a flag marking the default
 * choice.
 */
namespace Garrora.CSV
{
    public class DuplicateFieldInfo
    {
        public string Description { get; set; }

        public bool Default { get; set; }
    }
}
