/*
 * Renders an object as XML text under a caller-given root name.
 */
namespace Garrora
{
    public interface IXmlSerializable
    {
        string XmlString(string rootName);
    }
}
