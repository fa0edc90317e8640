namespace Garrora.Soap.Backup
{
    using System.CodeDom.Compiler;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    public delegate void CanBackupCompletedEventHandler(object sender, CanBackupCompletedEventArgs e);
}
