namespace Garrora.Soap.Client
{
    using System.CodeDom.Compiler;

    [GeneratedCode("wsdl", "4.0.30319.17929")]
    public delegate void RunSqlCompletedEventHandler(object sender, RunSqlCompletedEventArgs e);
}
