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
        
        public int ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public int ServerBackupJobID {
            get {
                return this.serverBackupJobIDField;
            }
            set {
                this.serverBackupJobIDField = value;
            }
        }
        
        public int SupersededByID {
            get {
                return this.supersededByIDField;
            }
            set {
                this.supersededByIDField = value;
            }
        }
        
        public string Filename {
            get {
                return this.filenameField;
            }
            set {
                this.filenameField = value;
            }
        }
        
        public string CheckSum {
            get {
                return this.checkSumField;
            }
            set {
                this.checkSumField = value;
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
        
        public bool IsCopy {
            get {
                return this.isCopyField;
            }
            set {
                this.isCopyField = value;
            }
        }
        
        public bool IsDatabase {
            get {
                return this.isDatabaseField;
            }
            set {
                this.isDatabaseField = value;
            }
        }
        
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
