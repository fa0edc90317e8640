namespace Garrora.Soap.Google
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void GetStaticMapSinglePointBytesCompletedEventHandler(object sender, GetStaticMapSinglePointBytesCompletedEventArgs e);
}
