namespace Garrora.Soap.Audit
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    public delegate void DevWorkCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
}
