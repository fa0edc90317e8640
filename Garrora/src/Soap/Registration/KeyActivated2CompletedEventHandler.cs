namespace Garrora.Soap.Registration
{
    using System.CodeDom.Compiler;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    public delegate void KeyActivated2CompletedEventHandler(object sender, KeyActivated2CompletedEventArgs e);
}
