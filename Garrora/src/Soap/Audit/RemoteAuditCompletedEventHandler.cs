namespace Garrora.Soap.Audit
{
    using System.CodeDom.Compiler;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    public delegate void RemoteAuditCompletedEventHandler(object sender, RemoteAuditCompletedEventArgs e);
}
