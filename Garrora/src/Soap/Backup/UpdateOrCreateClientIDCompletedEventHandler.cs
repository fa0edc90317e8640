namespace Garrora.Soap.Backup
{
    using System.CodeDom.Compiler;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    public delegate void UpdateOrCreateClientIDCompletedEventHandler(object sender, UpdateOrCreateClientIDCompletedEventArgs e);
}
