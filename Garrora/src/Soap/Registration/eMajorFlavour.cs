namespace Garrora.Soap.Registration
{
    using System;
    using System.CodeDom.Compiler;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.Web.Services.Description;

    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace="http://registration-service.example/")]
    public enum eMajorFlavour {
        
        NotSet,
        
        Garrora4,
        
        Remote,
        
        Server,
        
        Garrora4SOAPService,
        
        GeneralTool,
        
        InhouseTool,
        
        RandomDevelopmentApp,
        
        ProjectManagement,
        
        Tablet,
        
        SkyNet,
        
        Remote2016,
        
        Certification,
    }
}
