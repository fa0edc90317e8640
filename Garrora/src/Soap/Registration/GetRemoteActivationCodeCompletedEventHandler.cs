namespace Garrora.Soap.Registration
{
    using System.CodeDom.Compiler;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    public delegate void GetRemoteActivationCodeCompletedEventHandler(object sender, GetRemoteActivationCodeCompletedEventArgs e);
}
