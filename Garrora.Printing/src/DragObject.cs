/*
 * Holds an untyped entity together with a document outline, so both can travel as one object.
 */
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Renderers;
using Garrora.Printing.Shared;

namespace Garrora.Printing {
    public class DragObject {
        public object Entity { get; set; }
        public DocumentOutline Component { get; set; }
    }
}
