namespace Garrora.Soap.Update
{
    using System.CodeDom.Compiler;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    public delegate void UpdateFile3CompletedEventHandler(object sender, UpdateFile3CompletedEventArgs e);
}
