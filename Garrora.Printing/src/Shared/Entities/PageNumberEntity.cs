/*
 * A text entity whose default text is a page-number placeholder, with settings for which counter
 * it shows, how sets are grouped and which auxiliary-page labels it uses.
 */
using System.Xml.Serialization;

namespace Garrora.Printing.Shared.Entities
{
    public class PageNumberEntity : TextEntity
    {
        [XmlIgnore]
        public override string HelpContext { get => "https://help.example/47"; }

        public ePageCounterType PageCounterType { get; set; }
        public string SetsID { get; set; }
        public bool GroupSets { get; set; } = true;
        public string HasAuxPos { get; set; } = "yes";

        public string HasAuxNeg { get; set; } = "N/A";

        public string TotalProperty { get; set; }

        public PageNumberEntity()
        {
            // The placeholder is stored as ordinary Text, so it can be edited or overwritten like
            // any other text.
            this.Text = "{{PAGENUMBER}}";
        }

        public override string ToString()
        {
            return "Page Number";
        }

        public enum ePageCounterType
        {
            Current,
            Total,
            Set,
            Next,
            TotalAdder,
            HasAuxPage,
        }
    }
}
