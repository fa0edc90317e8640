/*
 * Carries one DocumentOutline through a settable property.
 */
using Garrora.Printing.Shared.Document;

namespace Garrora.Printing.Scripting
{
    public class ScriptHost
    {
        public DocumentOutline Document
        {
            get;
            set;
        }
    }

}
