namespace Garrora.Soap.Transfer
{
    using System;
    using System.CodeDom.Compiler;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.Web.Services.Description;

    [Serializable]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace="http://backup-transfer.example/")]
    public enum eMinorFlavour {
        
        NotSet,
        
        GarroraLite,
        
        GarroraService,
        
        NCC1701,
        
        RemoteDesktop,
        
        RemoteMobile,
        
        RemoteSmartphone,
        
        GarroraJobs,
        
        RemoteCustomer,
        
        Sales,
        
        Engineer,
        
        Customer,
        
        ServiceManager,
        
        Certification_Generic,
        
        Certification_ELLATRA,
        
        Certification_GarroraGas,
        
        Dashboard,
        
        Site,
    }
}
