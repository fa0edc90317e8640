namespace Garrora.Soap.Update
{
    using System;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;

    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace="http://update-service.example/")]
    public enum AssemblyStability {
        
        Invalid,
        
        Unknown,
        
        Alpha,
        
        Beta,
        
        RC,
        
        Release,
        
        NotSet,
    }
}
