namespace Garrora.Soap.Registration
{
    using System.CodeDom.Compiler;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    public delegate void GetAnyRemote2016CodeCompletedEventHandler(object sender, GetAnyRemote2016CodeCompletedEventArgs e);
}
