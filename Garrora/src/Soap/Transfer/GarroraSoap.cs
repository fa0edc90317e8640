using System;
using System.Web.Services.Protocols;
using System.ComponentModel;
using System.Diagnostics;

namespace Garrora.Soap.Transfer {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://garrora4soap.cliksoftware.com/")]
    public class ServerBackupJobContainer {
        
        private int idField;
        
        private int garroraCustomerIDField;
        
        private string ipField;
        
        private string machineNameField;
        
        private string jobnameField;

        private string clientJobnameField;

        private string folderField;
        
        private string statusField;
        
        private bool folderDeletedField;
        
        private System.DateTime jobDateField;
        
        /// <remarks/>
        public int ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public int GarroraCustomerID {
            get {
                return this.garroraCustomerIDField;
            }
            set {
                this.garroraCustomerIDField = value;
            }
        }
        
        /// <remarks/>
        public string IP {
            get {
                return this.ipField;
            }
            set {
                this.ipField = value;
            }
        }
        
        /// <remarks/>
        public string MachineName {
            get {
                return this.machineNameField;
            }
            set {
                this.machineNameField = value;
            }
        }
        
        /// <remarks/>
        public string Jobname {
            get {
                return this.jobnameField;
            }
            set {
                this.jobnameField = value;
            }
        }

        /// <remarks/>
        public string ClientJobname {
            get {
                return this.clientJobnameField;
            }
            set {
                this.clientJobnameField = value;
            }
        }

        /// <remarks/>
        public string Folder {
            get {
                return this.folderField;
            }
            set {
                this.folderField = value;
            }
        }
        
        /// <remarks/>
        public string Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <remarks/>
        public bool FolderDeleted {
            get {
                return this.folderDeletedField;
            }
            set {
                this.folderDeletedField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime JobDate {
            get {
                return this.jobDateField;
            }
            set {
                this.jobDateField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://garrora4soap.cliksoftware.com/")]
    public class ServerBackupJobItemContainer {
        
        private int idField;
        
        private int serverBackupJobIDField;
        
        private int supersededByIDField;
        
        private string filenameField;
        
        private string checkSumField;
        
        private string statusField;
        
        private bool isCopyField;
        
        private bool isDatabaseField;
        
        private System.Nullable<System.DateTime> fileDateField;
        
        /// <remarks/>
        public int ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public int ServerBackupJobID {
            get {
                return this.serverBackupJobIDField;
            }
            set {
                this.serverBackupJobIDField = value;
            }
        }
        
        /// <remarks/>
        public int SupersededByID {
            get {
                return this.supersededByIDField;
            }
            set {
                this.supersededByIDField = value;
            }
        }
        
        /// <remarks/>
        public string Filename {
            get {
                return this.filenameField;
            }
            set {
                this.filenameField = value;
            }
        }
        
        /// <remarks/>
        public string CheckSum {
            get {
                return this.checkSumField;
            }
            set {
                this.checkSumField = value;
            }
        }
        
        /// <remarks/>
        public string Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <remarks/>
        public bool IsCopy {
            get {
                return this.isCopyField;
            }
            set {
                this.isCopyField = value;
            }
        }
        
        /// <remarks/>
        public bool IsDatabase {
            get {
                return this.isDatabaseField;
            }
            set {
                this.isDatabaseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> FileDate {
            get {
                return this.fileDateField;
            }
            set {
                this.fileDateField = value;
            }
        }
    }
}
