/*
 * A TClassification whose Description always returns the fixed text "<new>" instead of stored
 * data.
 */
namespace Garrora.Data
{
    public class TNewClassification : TClassification
    {
        public TNewClassification() { }

        public override string Description
        {
            get
            {
                return "<new>";
            }
        }
    }
}
