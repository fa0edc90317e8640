/*
 * Describes one column an import can link records by, with a flag marking the default choice.
 */
namespace Garrora.CSV
{
    public class LinkFieldInfo
    {
        public string Description { get; set; }

        public bool Default { get; set; }
    }
}
