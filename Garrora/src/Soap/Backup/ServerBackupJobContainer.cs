using System;
using System.ServiceProcess;
using System.Management;

namespace Garrora.Soap.Backup
{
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
        
        public int ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public int GarroraCustomerID {
            get {
                return this.garroraCustomerIDField;
            }
            set {
                this.garroraCustomerIDField = value;
            }
        }
        
        public string IP {
            get {
                return this.ipField;
            }
            set {
                this.ipField = value;
            }
        }
        
        public string MachineName {
            get {
                return this.machineNameField;
            }
            set {
                this.machineNameField = value;
            }
        }
        
        public string Jobname {
            get {
                return this.jobnameField;
            }
            set {
                this.jobnameField = value;
            }
        }
        
        public string ClientJobname {
            get {
                return this.clientJobnameField;
            }
            set {
                this.clientJobnameField = value;
            }
        }
        
        public string Folder {
            get {
                return this.folderField;
            }
            set {
                this.folderField = value;
            }
        }
        
        public string Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public bool FolderDeleted {
            get {
                return this.folderDeletedField;
            }
            set {
                this.folderDeletedField = value;
            }
        }
        
        public System.DateTime JobDate {
            get {
                return this.jobDateField;
            }
            set {
                this.jobDateField = value;
            }
        }
    }
}
