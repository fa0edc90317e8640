namespace Garrora.Soap.Transfer
{
    using System.CodeDom.Compiler;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    public delegate void MarkFileAsCompleteCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
