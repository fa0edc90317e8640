/*
 * Declares a memberless attribute that serves only as a marker that reflection can detect.
 */
namespace Garrora.Data.X.Attributes
{
    public class XExcludeFromCleardownAttribute : System.Attribute
    {
        public XExcludeFromCleardownAttribute() : base()
        {
        }
    }
}
