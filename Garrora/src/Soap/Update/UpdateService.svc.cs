using System;
using System.ServiceProcess;
using System.Web;

namespace Garrora.Soap.Update
{
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://garrora4soap.cliksoftware.com/")]
    public class RemoteUpdateQueryResult
    {

        private bool availableField;

        private string shaHashField;

        private string availableVersionField;

        private System.Guid packageGuidField;

        public bool Available
        {
            get
            {
                return this.availableField;
            }
            set
            {
                this.availableField = value;
            }
        }

        public string ShaHash
        {
            get
            {
                return this.shaHashField;
            }
            set
            {
                this.shaHashField = value;
            }
        }

        public string AvailableVersion
        {
            get
            {
                return this.availableVersionField;
            }
            set
            {
                this.availableVersionField = value;
            }
        }

        public System.Guid PackageGuid
        {
            get
            {
                return this.packageGuidField;
            }
            set
            {
                this.packageGuidField = value;
            }
        }
    }
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://garrora4soap.cliksoftware.com/")]
    public class IdNamePair
    {

        private int idField;

        private string nameField;

        public int Id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://garrora4soap.cliksoftware.com/")]
    public class TUpdatePermission_Proxy
    {

        private int? idField;

        private int customerId_InGarrora4_DBField;

        private bool allowAlphaField;

        private bool allowBetaField;

        private string maxVersionNumberField;

        private eMajorFlavour packageFlavourField;

        private eCPUType cpuTypeField;

        private string companyNameField;

        private string lastSeenVersionNumberField;

        private System.DateTime dateAddedField;

        private System.DateTime dateModifiedField;

        private int addedUserIDField;

        private int modifiedUserIDField;

        private string addedUserField;

        private string modifiedUserField;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? ID
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        public int CustomerId_InGarrora4_DB
        {
            get
            {
                return this.customerId_InGarrora4_DBField;
            }
            set
            {
                this.customerId_InGarrora4_DBField = value;
            }
        }

        public bool AllowAlpha
        {
            get
            {
                return this.allowAlphaField;
            }
            set
            {
                this.allowAlphaField = value;
            }
        }

        public bool AllowBeta
        {
            get
            {
                return this.allowBetaField;
            }
            set
            {
                this.allowBetaField = value;
            }
        }

        public string MaxVersionNumber
        {
            get
            {
                return this.maxVersionNumberField;
            }
            set
            {
                this.maxVersionNumberField = value;
            }
        }

        public eMajorFlavour PackageFlavour
        {
            get
            {
                return this.packageFlavourField;
            }
            set
            {
                this.packageFlavourField = value;
            }
        }

        public eCPUType CpuType
        {
            get
            {
                return this.cpuTypeField;
            }
            set
            {
                this.cpuTypeField = value;
            }
        }

        public string CompanyName
        {
            get
            {
                return this.companyNameField;
            }
            set
            {
                this.companyNameField = value;
            }
        }

        public string LastSeenVersionNumber
        {
            get
            {
                return this.lastSeenVersionNumberField;
            }
            set
            {
                this.lastSeenVersionNumberField = value;
            }
        }

        public System.DateTime DateAdded
        {
            get
            {
                return this.dateAddedField;
            }
            set
            {
                this.dateAddedField = value;
            }
        }

        public System.DateTime DateModified
        {
            get
            {
                return this.dateModifiedField;
            }
            set
            {
                this.dateModifiedField = value;
            }
        }

        public int AddedUserID
        {
            get
            {
                return this.addedUserIDField;
            }
            set
            {
                this.addedUserIDField = value;
            }
        }

        public int ModifiedUserID
        {
            get
            {
                return this.modifiedUserIDField;
            }
            set
            {
                this.modifiedUserIDField = value;
            }
        }

        public string AddedUser
        {
            get
            {
                return this.addedUserField;
            }
            set
            {
                this.addedUserField = value;
            }
        }

        public string ModifiedUser
        {
            get
            {
                return this.modifiedUserField;
            }
            set
            {
                this.modifiedUserField = value;
            }
        }
    }
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://garrora4soap.cliksoftware.com/")]
    public class SimpleProxyListWrapperOfTUpdatePermission_ProxyTUpdatePermission
    {

        private int countField;

        private TUpdatePermission_Proxy[] itemsField;

        public int Count
        {
            get
            {
                return this.countField;
            }
            set
            {
                this.countField = value;
            }
        }

        public TUpdatePermission_Proxy[] Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }
    }
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://garrora4soap.cliksoftware.com/")]
    public class TUpdatePackage_Proxy
    {

        private int? idField;

        private int packageMajorField;

        private int packageMinorField;

        private int packageBuildField;

        private int packageRevisionField;

        private System.Nullable<System.Guid> packageGuidField;

        private string shaHashField;

        private eMajorFlavour packageFlavourField;

        private AssemblyStability assemblyStabilityField;

        private eCPUType cpuTypeField;

        private string packageLocalPathField;

        private string packageDownloadLinkField;

        private System.DateTime dateAddedField;

        private System.DateTime dateModifiedField;

        private int addedUserIDField;

        private int modifiedUserIDField;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public int? ID
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        public int PackageMajor
        {
            get
            {
                return this.packageMajorField;
            }
            set
            {
                this.packageMajorField = value;
            }
        }

        public int PackageMinor
        {
            get
            {
                return this.packageMinorField;
            }
            set
            {
                this.packageMinorField = value;
            }
        }

        public int PackageBuild
        {
            get
            {
                return this.packageBuildField;
            }
            set
            {
                this.packageBuildField = value;
            }
        }

        public int PackageRevision
        {
            get
            {
                return this.packageRevisionField;
            }
            set
            {
                this.packageRevisionField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.Nullable<System.Guid> PackageGuid
        {
            get
            {
                return this.packageGuidField;
            }
            set
            {
                this.packageGuidField = value;
            }
        }

        public string ShaHash
        {
            get
            {
                return this.shaHashField;
            }
            set
            {
                this.shaHashField = value;
            }
        }

        public eMajorFlavour PackageFlavour
        {
            get
            {
                return this.packageFlavourField;
            }
            set
            {
                this.packageFlavourField = value;
            }
        }

        public AssemblyStability AssemblyStability
        {
            get
            {
                return this.assemblyStabilityField;
            }
            set
            {
                this.assemblyStabilityField = value;
            }
        }

        public eCPUType CpuType
        {
            get
            {
                return this.cpuTypeField;
            }
            set
            {
                this.cpuTypeField = value;
            }
        }

        public string PackageLocalPath
        {
            get
            {
                return this.packageLocalPathField;
            }
            set
            {
                this.packageLocalPathField = value;
            }
        }

        public string PackageDownloadLink
        {
            get
            {
                return this.packageDownloadLinkField;
            }
            set
            {
                this.packageDownloadLinkField = value;
            }
        }

        public System.DateTime DateAdded
        {
            get
            {
                return this.dateAddedField;
            }
            set
            {
                this.dateAddedField = value;
            }
        }

        public System.DateTime DateModified
        {
            get
            {
                return this.dateModifiedField;
            }
            set
            {
                this.dateModifiedField = value;
            }
        }

        public int AddedUserID
        {
            get
            {
                return this.addedUserIDField;
            }
            set
            {
                this.addedUserIDField = value;
            }
        }

        public int ModifiedUserID
        {
            get
            {
                return this.modifiedUserIDField;
            }
            set
            {
                this.modifiedUserIDField = value;
            }
        }
    }
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://garrora4soap.cliksoftware.com/")]
    public class SimpleProxyListWrapperOfTUpdatePackage_ProxyTUpdatePackage
    {

        private int countField;

        private TUpdatePackage_Proxy[] itemsField;

        public int Count
        {
            get
            {
                return this.countField;
            }
            set
            {
                this.countField = value;
            }
        }

        public TUpdatePackage_Proxy[] Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }
    }
}
