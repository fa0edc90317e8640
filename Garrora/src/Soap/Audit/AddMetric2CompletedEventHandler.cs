namespace Garrora.Soap.Audit
{
    using System.CodeDom.Compiler;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    public delegate void AddMetric2CompletedEventHandler(object sender, AddMetric2CompletedEventArgs e);
}
