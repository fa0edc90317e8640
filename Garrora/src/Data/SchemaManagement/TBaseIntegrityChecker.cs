/*
 * Two small wrappers, one holding a TBase and one an IXView, each set in the constructor and
 * read-only from outside afterwards.
 */
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.SchemaManagement
{
    public class TBaseObject
    {
        public TBase BaseObject { get; private set; }
        public TBaseObject(TBase baseobject)
        {
            BaseObject = baseobject;
        }
    }

    public class XBaseView
    {
        public IXView BaseObject { get; private set; }
        public XBaseView(IXView baseobject)
        {
            BaseObject = baseobject;
        }
    }
}
