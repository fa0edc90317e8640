namespace Garrora.Soap.SMS
{
    using System.CodeDom.Compiler;

    [GeneratedCode("wsdl", "2.0.50727.3038")]
    public delegate void getSMSCompletedEventHandler(object sender, getSMSCompletedEventArgs e);
}
