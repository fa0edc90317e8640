namespace Garrora.Soap.Google
{
    using System.CodeDom.Compiler;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    public delegate void GetDistanceMatrixJsonCompletedEventHandler(object sender, GetDistanceMatrixJsonCompletedEventArgs e);
}
