namespace Garrora.Soap.Backup {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="BITSSoap", Namespace="http://garrora4soap.talbevel.com/")]
    public partial class BITS : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback DEVELOPMENTOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback CoreVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback CheckDatabaseStateOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteOldDatabaseBackupFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateOrCreateClientIDOperationCompleted;
        
        private System.Threading.SendOrPostCallback CanBackupOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetBackupASAPOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetBackupASAPOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetNextBackupDueDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLastBackupDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetNextBackupDueDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetJobNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCodeOperationCompleted;
        
        private System.Threading.SendOrPostCallback PrepareJobOperationCompleted;
        
        private System.Threading.SendOrPostCallback MarkAsCompleteOperationCompleted;
        
        private System.Threading.SendOrPostCallback RenameFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback ChkForLostFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback TidyDuplicatesOperationCompleted;
        
        private System.Threading.SendOrPostCallback ChkForExistingFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback ChkForExistingWithoutCheckSumOperationCompleted;
        
        private System.Threading.SendOrPostCallback AboutToSendOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateStatusOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoveTempExtensionOperationCompleted;
        
        private System.Threading.SendOrPostCallback HaveSentOperationCompleted;
        
        private System.Threading.SendOrPostCallback DoesFileExistOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFileNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFileLocationOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteFileIfNotRequiredForAnyOtherBackupsOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteJobOperationCompleted;
        
        private System.Threading.SendOrPostCallback DoesFolderExistOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetListOfJobsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetListOfJobItemsOperationCompleted;
        
        /// <remarks/>
        public BITS() {
            this.Url = "http://garrora4soap.talbevel.com/service/bits.asmx";
        }

        /// <remarks/>
        public event DEVELOPMENTCompletedEventHandler DEVELOPMENTCompleted;

        /// <remarks/>
        public event GetVersionCompletedEventHandler GetVersionCompleted;

        /// <remarks/>
        public event CoreVersionCompletedEventHandler CoreVersionCompleted;

        /// <remarks/>
        public event CheckDatabaseStateCompletedEventHandler CheckDatabaseStateCompleted;

        /// <remarks/>
        public event DeleteOldDatabaseBackupFilesCompletedEventHandler DeleteOldDatabaseBackupFilesCompleted;

        /// <remarks/>
        public event UpdateOrCreateClientIDCompletedEventHandler UpdateOrCreateClientIDCompleted;

        /// <remarks/>
        public event CanBackupCompletedEventHandler CanBackupCompleted;

        /// <remarks/>
        public event GetBackupASAPCompletedEventHandler GetBackupASAPCompleted;

        /// <remarks/>
        public event SetBackupASAPCompletedEventHandler SetBackupASAPCompleted;

        /// <remarks/>
        public event GetNextBackupDueDateCompletedEventHandler GetNextBackupDueDateCompleted;

        /// <remarks/>
        public event GetLastBackupDateCompletedEventHandler GetLastBackupDateCompleted;

        /// <remarks/>
        public event SetNextBackupDueDateCompletedEventHandler SetNextBackupDueDateCompleted;

        /// <remarks/>
        public event GetJobNameCompletedEventHandler GetJobNameCompleted;

        /// <remarks/>
        public event GetCodeCompletedEventHandler GetCodeCompleted;

        /// <remarks/>
        public event PrepareJobCompletedEventHandler PrepareJobCompleted;

        /// <remarks/>
        public event MarkAsCompleteCompletedEventHandler MarkAsCompleteCompleted;

        /// <remarks/>
        public event RenameFileCompletedEventHandler RenameFileCompleted;

        /// <remarks/>
        public event ChkForLostFileCompletedEventHandler ChkForLostFileCompleted;

        /// <remarks/>
        public event TidyDuplicatesCompletedEventHandler TidyDuplicatesCompleted;

        /// <remarks/>
        public event ChkForExistingFileCompletedEventHandler ChkForExistingFileCompleted;

        /// <remarks/>
        public event ChkForExistingWithoutCheckSumCompletedEventHandler ChkForExistingWithoutCheckSumCompleted;

        /// <remarks/>
        public event AboutToSendCompletedEventHandler AboutToSendCompleted;

        /// <remarks/>
        public event UpdateStatusCompletedEventHandler UpdateStatusCompleted;

        /// <remarks/>
        public event RemoveTempExtensionCompletedEventHandler RemoveTempExtensionCompleted;

        /// <remarks/>
        public event HaveSentCompletedEventHandler HaveSentCompleted;

        /// <remarks/>
        public event DoesFileExistCompletedEventHandler DoesFileExistCompleted;

        /// <remarks/>
        public event GetFileNameCompletedEventHandler GetFileNameCompleted;

        /// <remarks/>
        public event GetFileLocationCompletedEventHandler GetFileLocationCompleted;

        /// <remarks/>
        public event DeleteFileIfNotRequiredForAnyOtherBackupsCompletedEventHandler DeleteFileIfNotRequiredForAnyOtherBackupsCompleted;

        /// <remarks/>
        public event DeleteJobCompletedEventHandler DeleteJobCompleted;

        /// <remarks/>
        public event DoesFolderExistCompletedEventHandler DoesFolderExistCompleted;

        /// <remarks/>
        public event DeleteFileCompletedEventHandler DeleteFileCompleted;

        /// <remarks/>
        public event GetListOfJobsCompletedEventHandler GetListOfJobsCompleted;

        /// <remarks/>
        public event GetListOfJobItemsCompletedEventHandler GetListOfJobItemsCompleted;

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/DEVELOPMENT", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DEVELOPMENT() {
            this.Invoke("DEVELOPMENT", new object[0]);
        }

        /// <remarks/>
        public System.IAsyncResult BeginDEVELOPMENT(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DEVELOPMENT", new object[0], callback, asyncState);
        }

        /// <remarks/>
        public void EndDEVELOPMENT(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }

        /// <remarks/>
        public void DEVELOPMENTAsync() {
            this.DEVELOPMENTAsync(null);
        }

        /// <remarks/>
        public void DEVELOPMENTAsync(object userState) {
            if ((this.DEVELOPMENTOperationCompleted == null)) {
                this.DEVELOPMENTOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDEVELOPMENTOperationCompleted);
            }
            this.InvokeAsync("DEVELOPMENT", new object[0], this.DEVELOPMENTOperationCompleted, userState);
        }
        
        private void OnDEVELOPMENTOperationCompleted(object arg) {
            if ((this.DEVELOPMENTCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DEVELOPMENTCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/GetVersion", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetVersion() {
            object[] results = this.Invoke("GetVersion", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetVersion(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetVersion", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetVersion(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetVersionAsync() {
            this.GetVersionAsync(null);
        }
        
        /// <remarks/>
        public void GetVersionAsync(object userState) {
            if ((this.GetVersionOperationCompleted == null)) {
                this.GetVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetVersionOperationCompleted);
            }
            this.InvokeAsync("GetVersion", new object[0], this.GetVersionOperationCompleted, userState);
        }
        
        private void OnGetVersionOperationCompleted(object arg) {
            if ((this.GetVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetVersionCompleted(this, new GetVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/CoreVersion", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CoreVersion() {
            object[] results = this.Invoke("CoreVersion", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCoreVersion(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CoreVersion", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string EndCoreVersion(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CoreVersionAsync() {
            this.CoreVersionAsync(null);
        }
        
        /// <remarks/>
        public void CoreVersionAsync(object userState) {
            if ((this.CoreVersionOperationCompleted == null)) {
                this.CoreVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCoreVersionOperationCompleted);
            }
            this.InvokeAsync("CoreVersion", new object[0], this.CoreVersionOperationCompleted, userState);
        }
        
        private void OnCoreVersionOperationCompleted(object arg) {
            if ((this.CoreVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CoreVersionCompleted(this, new CoreVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/CheckDatabaseState", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CheckDatabaseState(string auth) {
            object[] results = this.Invoke("CheckDatabaseState", new object[] {
                        auth});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCheckDatabaseState(string auth, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CheckDatabaseState", new object[] {
                        auth}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndCheckDatabaseState(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void CheckDatabaseStateAsync(string auth) {
            this.CheckDatabaseStateAsync(auth, null);
        }
        
        /// <remarks/>
        public void CheckDatabaseStateAsync(string auth, object userState) {
            if ((this.CheckDatabaseStateOperationCompleted == null)) {
                this.CheckDatabaseStateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCheckDatabaseStateOperationCompleted);
            }
            this.InvokeAsync("CheckDatabaseState", new object[] {
                        auth}, this.CheckDatabaseStateOperationCompleted, userState);
        }
        
        private void OnCheckDatabaseStateOperationCompleted(object arg) {
            if ((this.CheckDatabaseStateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CheckDatabaseStateCompleted(this, new CheckDatabaseStateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/DeleteOldDatabaseBackupFiles", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DeleteOldDatabaseBackupFiles(string auth, string companyName, string licenseNumber, int numberOfDatabaseBackupsToKeep, bool chkFolders) {
            this.Invoke("DeleteOldDatabaseBackupFiles", new object[] {
                        auth,
                        companyName,
                        licenseNumber,
                        numberOfDatabaseBackupsToKeep,
                        chkFolders});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDeleteOldDatabaseBackupFiles(string auth, string companyName, string licenseNumber, int numberOfDatabaseBackupsToKeep, bool chkFolders, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeleteOldDatabaseBackupFiles", new object[] {
                        auth,
                        companyName,
                        licenseNumber,
                        numberOfDatabaseBackupsToKeep,
                        chkFolders}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndDeleteOldDatabaseBackupFiles(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void DeleteOldDatabaseBackupFilesAsync(string auth, string companyName, string licenseNumber, int numberOfDatabaseBackupsToKeep, bool chkFolders) {
            this.DeleteOldDatabaseBackupFilesAsync(auth, companyName, licenseNumber, numberOfDatabaseBackupsToKeep, chkFolders, null);
        }
        
        /// <remarks/>
        public void DeleteOldDatabaseBackupFilesAsync(string auth, string companyName, string licenseNumber, int numberOfDatabaseBackupsToKeep, bool chkFolders, object userState) {
            if ((this.DeleteOldDatabaseBackupFilesOperationCompleted == null)) {
                this.DeleteOldDatabaseBackupFilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteOldDatabaseBackupFilesOperationCompleted);
            }
            this.InvokeAsync("DeleteOldDatabaseBackupFiles", new object[] {
                        auth,
                        companyName,
                        licenseNumber,
                        numberOfDatabaseBackupsToKeep,
                        chkFolders}, this.DeleteOldDatabaseBackupFilesOperationCompleted, userState);
        }
        
        private void OnDeleteOldDatabaseBackupFilesOperationCompleted(object arg) {
            if ((this.DeleteOldDatabaseBackupFilesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteOldDatabaseBackupFilesCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/UpdateOrCreateClientID", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int UpdateOrCreateClientID(string auth, string companyName, string licenseNumber, string machineName, string IP, eMajorFlavour applicationMajor, eMinorFlavour applicationMinor, string applicationVersion, string coreVersion) {
            object[] results = this.Invoke("UpdateOrCreateClientID", new object[] {
                        auth,
                        companyName,
                        licenseNumber,
                        machineName,
                        IP,
                        applicationMajor,
                        applicationMinor,
                        applicationVersion,
                        coreVersion});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUpdateOrCreateClientID(string auth, string companyName, string licenseNumber, string machineName, string IP, eMajorFlavour applicationMajor, eMinorFlavour applicationMinor, string applicationVersion, string coreVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateOrCreateClientID", new object[] {
                        auth,
                        companyName,
                        licenseNumber,
                        machineName,
                        IP,
                        applicationMajor,
                        applicationMinor,
                        applicationVersion,
                        coreVersion}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndUpdateOrCreateClientID(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void UpdateOrCreateClientIDAsync(string auth, string companyName, string licenseNumber, string machineName, string IP, eMajorFlavour applicationMajor, eMinorFlavour applicationMinor, string applicationVersion, string coreVersion) {
            this.UpdateOrCreateClientIDAsync(auth, companyName, licenseNumber, machineName, IP, applicationMajor, applicationMinor, applicationVersion, coreVersion, null);
        }
        
        /// <remarks/>
        public void UpdateOrCreateClientIDAsync(string auth, string companyName, string licenseNumber, string machineName, string IP, eMajorFlavour applicationMajor, eMinorFlavour applicationMinor, string applicationVersion, string coreVersion, object userState) {
            if ((this.UpdateOrCreateClientIDOperationCompleted == null)) {
                this.UpdateOrCreateClientIDOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateOrCreateClientIDOperationCompleted);
            }
            this.InvokeAsync("UpdateOrCreateClientID", new object[] {
                        auth,
                        companyName,
                        licenseNumber,
                        machineName,
                        IP,
                        applicationMajor,
                        applicationMinor,
                        applicationVersion,
                        coreVersion}, this.UpdateOrCreateClientIDOperationCompleted, userState);
        }
        
        private void OnUpdateOrCreateClientIDOperationCompleted(object arg) {
            if ((this.UpdateOrCreateClientIDCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateOrCreateClientIDCompleted(this, new UpdateOrCreateClientIDCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/CanBackup", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CanBackup(string auth, int clientID) {
            object[] results = this.Invoke("CanBackup", new object[] {
                        auth,
                        clientID});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCanBackup(string auth, int clientID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CanBackup", new object[] {
                        auth,
                        clientID}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndCanBackup(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void CanBackupAsync(string auth, int clientID) {
            this.CanBackupAsync(auth, clientID, null);
        }
        
        /// <remarks/>
        public void CanBackupAsync(string auth, int clientID, object userState) {
            if ((this.CanBackupOperationCompleted == null)) {
                this.CanBackupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCanBackupOperationCompleted);
            }
            this.InvokeAsync("CanBackup", new object[] {
                        auth,
                        clientID}, this.CanBackupOperationCompleted, userState);
        }
        
        private void OnCanBackupOperationCompleted(object arg) {
            if ((this.CanBackupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CanBackupCompleted(this, new CanBackupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/GetBackupASAP", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool GetBackupASAP(string auth, int clientID) {
            object[] results = this.Invoke("GetBackupASAP", new object[] {
                        auth,
                        clientID});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetBackupASAP(string auth, int clientID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetBackupASAP", new object[] {
                        auth,
                        clientID}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndGetBackupASAP(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void GetBackupASAPAsync(string auth, int clientID) {
            this.GetBackupASAPAsync(auth, clientID, null);
        }
        
        /// <remarks/>
        public void GetBackupASAPAsync(string auth, int clientID, object userState) {
            if ((this.GetBackupASAPOperationCompleted == null)) {
                this.GetBackupASAPOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetBackupASAPOperationCompleted);
            }
            this.InvokeAsync("GetBackupASAP", new object[] {
                        auth,
                        clientID}, this.GetBackupASAPOperationCompleted, userState);
        }
        
        private void OnGetBackupASAPOperationCompleted(object arg) {
            if ((this.GetBackupASAPCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetBackupASAPCompleted(this, new GetBackupASAPCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/SetBackupASAP", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SetBackupASAP(string auth, int clientID, bool ASAP) {
            this.Invoke("SetBackupASAP", new object[] {
                        auth,
                        clientID,
                        ASAP});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSetBackupASAP(string auth, int clientID, bool ASAP, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SetBackupASAP", new object[] {
                        auth,
                        clientID,
                        ASAP}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndSetBackupASAP(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void SetBackupASAPAsync(string auth, int clientID, bool ASAP) {
            this.SetBackupASAPAsync(auth, clientID, ASAP, null);
        }
        
        /// <remarks/>
        public void SetBackupASAPAsync(string auth, int clientID, bool ASAP, object userState) {
            if ((this.SetBackupASAPOperationCompleted == null)) {
                this.SetBackupASAPOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetBackupASAPOperationCompleted);
            }
            this.InvokeAsync("SetBackupASAP", new object[] {
                        auth,
                        clientID,
                        ASAP}, this.SetBackupASAPOperationCompleted, userState);
        }
        
        private void OnSetBackupASAPOperationCompleted(object arg) {
            if ((this.SetBackupASAPCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SetBackupASAPCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/GetNextBackupDueDate", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.DateTime GetNextBackupDueDate(string auth, int clientID) {
            object[] results = this.Invoke("GetNextBackupDueDate", new object[] {
                        auth,
                        clientID});
            return ((System.DateTime)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetNextBackupDueDate(string auth, int clientID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetNextBackupDueDate", new object[] {
                        auth,
                        clientID}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.DateTime EndGetNextBackupDueDate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.DateTime)(results[0]));
        }
        
        /// <remarks/>
        public void GetNextBackupDueDateAsync(string auth, int clientID) {
            this.GetNextBackupDueDateAsync(auth, clientID, null);
        }
        
        /// <remarks/>
        public void GetNextBackupDueDateAsync(string auth, int clientID, object userState) {
            if ((this.GetNextBackupDueDateOperationCompleted == null)) {
                this.GetNextBackupDueDateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetNextBackupDueDateOperationCompleted);
            }
            this.InvokeAsync("GetNextBackupDueDate", new object[] {
                        auth,
                        clientID}, this.GetNextBackupDueDateOperationCompleted, userState);
        }
        
        private void OnGetNextBackupDueDateOperationCompleted(object arg) {
            if ((this.GetNextBackupDueDateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetNextBackupDueDateCompleted(this, new GetNextBackupDueDateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/GetLastBackupDate", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.DateTime GetLastBackupDate(string auth, int clientID) {
            object[] results = this.Invoke("GetLastBackupDate", new object[] {
                        auth,
                        clientID});
            return ((System.DateTime)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetLastBackupDate(string auth, int clientID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetLastBackupDate", new object[] {
                        auth,
                        clientID}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.DateTime EndGetLastBackupDate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.DateTime)(results[0]));
        }
        
        /// <remarks/>
        public void GetLastBackupDateAsync(string auth, int clientID) {
            this.GetLastBackupDateAsync(auth, clientID, null);
        }
        
        /// <remarks/>
        public void GetLastBackupDateAsync(string auth, int clientID, object userState) {
            if ((this.GetLastBackupDateOperationCompleted == null)) {
                this.GetLastBackupDateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLastBackupDateOperationCompleted);
            }
            this.InvokeAsync("GetLastBackupDate", new object[] {
                        auth,
                        clientID}, this.GetLastBackupDateOperationCompleted, userState);
        }
        
        private void OnGetLastBackupDateOperationCompleted(object arg) {
            if ((this.GetLastBackupDateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLastBackupDateCompleted(this, new GetLastBackupDateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/SetNextBackupDueDate", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SetNextBackupDueDate(string auth, int clientID, System.DateTime nextDate) {
            this.Invoke("SetNextBackupDueDate", new object[] {
                        auth,
                        clientID,
                        nextDate});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSetNextBackupDueDate(string auth, int clientID, System.DateTime nextDate, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SetNextBackupDueDate", new object[] {
                        auth,
                        clientID,
                        nextDate}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndSetNextBackupDueDate(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void SetNextBackupDueDateAsync(string auth, int clientID, System.DateTime nextDate) {
            this.SetNextBackupDueDateAsync(auth, clientID, nextDate, null);
        }
        
        /// <remarks/>
        public void SetNextBackupDueDateAsync(string auth, int clientID, System.DateTime nextDate, object userState) {
            if ((this.SetNextBackupDueDateOperationCompleted == null)) {
                this.SetNextBackupDueDateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetNextBackupDueDateOperationCompleted);
            }
            this.InvokeAsync("SetNextBackupDueDate", new object[] {
                        auth,
                        clientID,
                        nextDate}, this.SetNextBackupDueDateOperationCompleted, userState);
        }
        
        private void OnSetNextBackupDueDateOperationCompleted(object arg) {
            if ((this.SetNextBackupDueDateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SetNextBackupDueDateCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/GetJobName", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetJobName() {
            object[] results = this.Invoke("GetJobName", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetJobName(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetJobName", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetJobName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetJobNameAsync() {
            this.GetJobNameAsync(null);
        }
        
        /// <remarks/>
        public void GetJobNameAsync(object userState) {
            if ((this.GetJobNameOperationCompleted == null)) {
                this.GetJobNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetJobNameOperationCompleted);
            }
            this.InvokeAsync("GetJobName", new object[0], this.GetJobNameOperationCompleted, userState);
        }
        
        private void OnGetJobNameOperationCompleted(object arg) {
            if ((this.GetJobNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetJobNameCompleted(this, new GetJobNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/GetCode", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetCode(string auth, int clientID, int jobID) {
            object[] results = this.Invoke("GetCode", new object[] {
                        auth,
                        clientID,
                        jobID});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetCode(string auth, int clientID, int jobID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetCode", new object[] {
                        auth,
                        clientID,
                        jobID}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetCode(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetCodeAsync(string auth, int clientID, int jobID) {
            this.GetCodeAsync(auth, clientID, jobID, null);
        }
        
        /// <remarks/>
        public void GetCodeAsync(string auth, int clientID, int jobID, object userState) {
            if ((this.GetCodeOperationCompleted == null)) {
                this.GetCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetCodeOperationCompleted);
            }
            this.InvokeAsync("GetCode", new object[] {
                        auth,
                        clientID,
                        jobID}, this.GetCodeOperationCompleted, userState);
        }
        
        private void OnGetCodeOperationCompleted(object arg) {
            if ((this.GetCodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetCodeCompleted(this, new GetCodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/PrepareJob", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int PrepareJob(string auth, int clientID, string key, string jobName, string clientJobName, string clientIP, string clientMachineName) {
            object[] results = this.Invoke("PrepareJob", new object[] {
                        auth,
                        clientID,
                        key,
                        jobName,
                        clientJobName,
                        clientIP,
                        clientMachineName});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPrepareJob(string auth, int clientID, string key, string jobName, string clientJobName, string clientIP, string clientMachineName, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PrepareJob", new object[] {
                        auth,
                        clientID,
                        key,
                        jobName,
                        clientJobName,
                        clientIP,
                        clientMachineName}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndPrepareJob(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void PrepareJobAsync(string auth, int clientID, string key, string jobName, string clientJobName, string clientIP, string clientMachineName) {
            this.PrepareJobAsync(auth, clientID, key, jobName, clientJobName, clientIP, clientMachineName, null);
        }
        
        /// <remarks/>
        public void PrepareJobAsync(string auth, int clientID, string key, string jobName, string clientJobName, string clientIP, string clientMachineName, object userState) {
            if ((this.PrepareJobOperationCompleted == null)) {
                this.PrepareJobOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPrepareJobOperationCompleted);
            }
            this.InvokeAsync("PrepareJob", new object[] {
                        auth,
                        clientID,
                        key,
                        jobName,
                        clientJobName,
                        clientIP,
                        clientMachineName}, this.PrepareJobOperationCompleted, userState);
        }
        
        private void OnPrepareJobOperationCompleted(object arg) {
            if ((this.PrepareJobCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PrepareJobCompleted(this, new PrepareJobCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/MarkAsComplete", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void MarkAsComplete(string auth, int ClientID, string jobName) {
            this.Invoke("MarkAsComplete", new object[] {
                        auth,
                        ClientID,
                        jobName});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginMarkAsComplete(string auth, int ClientID, string jobName, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("MarkAsComplete", new object[] {
                        auth,
                        ClientID,
                        jobName}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndMarkAsComplete(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void MarkAsCompleteAsync(string auth, int ClientID, string jobName) {
            this.MarkAsCompleteAsync(auth, ClientID, jobName, null);
        }
        
        /// <remarks/>
        public void MarkAsCompleteAsync(string auth, int ClientID, string jobName, object userState) {
            if ((this.MarkAsCompleteOperationCompleted == null)) {
                this.MarkAsCompleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMarkAsCompleteOperationCompleted);
            }
            this.InvokeAsync("MarkAsComplete", new object[] {
                        auth,
                        ClientID,
                        jobName}, this.MarkAsCompleteOperationCompleted, userState);
        }
        
        private void OnMarkAsCompleteOperationCompleted(object arg) {
            if ((this.MarkAsCompleteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.MarkAsCompleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/RenameFile", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool RenameFile(string auth, string file1, string file2) {
            object[] results = this.Invoke("RenameFile", new object[] {
                        auth,
                        file1,
                        file2});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRenameFile(string auth, string file1, string file2, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RenameFile", new object[] {
                        auth,
                        file1,
                        file2}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndRenameFile(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void RenameFileAsync(string auth, string file1, string file2) {
            this.RenameFileAsync(auth, file1, file2, null);
        }
        
        /// <remarks/>
        public void RenameFileAsync(string auth, string file1, string file2, object userState) {
            if ((this.RenameFileOperationCompleted == null)) {
                this.RenameFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRenameFileOperationCompleted);
            }
            this.InvokeAsync("RenameFile", new object[] {
                        auth,
                        file1,
                        file2}, this.RenameFileOperationCompleted, userState);
        }
        
        private void OnRenameFileOperationCompleted(object arg) {
            if ((this.RenameFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RenameFileCompleted(this, new RenameFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/ChkForLostFile", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool ChkForLostFile(string auth, int serverBackupJobItemID, string tempExtension) {
            object[] results = this.Invoke("ChkForLostFile", new object[] {
                        auth,
                        serverBackupJobItemID,
                        tempExtension});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginChkForLostFile(string auth, int serverBackupJobItemID, string tempExtension, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ChkForLostFile", new object[] {
                        auth,
                        serverBackupJobItemID,
                        tempExtension}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndChkForLostFile(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void ChkForLostFileAsync(string auth, int serverBackupJobItemID, string tempExtension) {
            this.ChkForLostFileAsync(auth, serverBackupJobItemID, tempExtension, null);
        }
        
        /// <remarks/>
        public void ChkForLostFileAsync(string auth, int serverBackupJobItemID, string tempExtension, object userState) {
            if ((this.ChkForLostFileOperationCompleted == null)) {
                this.ChkForLostFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnChkForLostFileOperationCompleted);
            }
            this.InvokeAsync("ChkForLostFile", new object[] {
                        auth,
                        serverBackupJobItemID,
                        tempExtension}, this.ChkForLostFileOperationCompleted, userState);
        }
        
        private void OnChkForLostFileOperationCompleted(object arg) {
            if ((this.ChkForLostFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ChkForLostFileCompleted(this, new ChkForLostFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/TidyDuplicates", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void TidyDuplicates(string auth, int clientID) {
            this.Invoke("TidyDuplicates", new object[] {
                        auth,
                        clientID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginTidyDuplicates(string auth, int clientID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("TidyDuplicates", new object[] {
                        auth,
                        clientID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndTidyDuplicates(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void TidyDuplicatesAsync(string auth, int clientID) {
            this.TidyDuplicatesAsync(auth, clientID, null);
        }
        
        /// <remarks/>
        public void TidyDuplicatesAsync(string auth, int clientID, object userState) {
            if ((this.TidyDuplicatesOperationCompleted == null)) {
                this.TidyDuplicatesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTidyDuplicatesOperationCompleted);
            }
            this.InvokeAsync("TidyDuplicates", new object[] {
                        auth,
                        clientID}, this.TidyDuplicatesOperationCompleted, userState);
        }
        
        private void OnTidyDuplicatesOperationCompleted(object arg) {
            if ((this.TidyDuplicatesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TidyDuplicatesCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/ChkForExistingFile", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ChkForExistingFile(string auth, int jobid, string filename, string checksum, bool isDatabase) {
            object[] results = this.Invoke("ChkForExistingFile", new object[] {
                        auth,
                        jobid,
                        filename,
                        checksum,
                        isDatabase});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginChkForExistingFile(string auth, int jobid, string filename, string checksum, bool isDatabase, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ChkForExistingFile", new object[] {
                        auth,
                        jobid,
                        filename,
                        checksum,
                        isDatabase}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndChkForExistingFile(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void ChkForExistingFileAsync(string auth, int jobid, string filename, string checksum, bool isDatabase) {
            this.ChkForExistingFileAsync(auth, jobid, filename, checksum, isDatabase, null);
        }
        
        /// <remarks/>
        public void ChkForExistingFileAsync(string auth, int jobid, string filename, string checksum, bool isDatabase, object userState) {
            if ((this.ChkForExistingFileOperationCompleted == null)) {
                this.ChkForExistingFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnChkForExistingFileOperationCompleted);
            }
            this.InvokeAsync("ChkForExistingFile", new object[] {
                        auth,
                        jobid,
                        filename,
                        checksum,
                        isDatabase}, this.ChkForExistingFileOperationCompleted, userState);
        }
        
        private void OnChkForExistingFileOperationCompleted(object arg) {
            if ((this.ChkForExistingFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ChkForExistingFileCompleted(this, new ChkForExistingFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/ChkForExistingWithoutCheckSum", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ChkForExistingWithoutCheckSum(string auth, int jobid, string filename, string checksum) {
            object[] results = this.Invoke("ChkForExistingWithoutCheckSum", new object[] {
                        auth,
                        jobid,
                        filename,
                        checksum});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginChkForExistingWithoutCheckSum(string auth, int jobid, string filename, string checksum, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ChkForExistingWithoutCheckSum", new object[] {
                        auth,
                        jobid,
                        filename,
                        checksum}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndChkForExistingWithoutCheckSum(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void ChkForExistingWithoutCheckSumAsync(string auth, int jobid, string filename, string checksum) {
            this.ChkForExistingWithoutCheckSumAsync(auth, jobid, filename, checksum, null);
        }
        
        /// <remarks/>
        public void ChkForExistingWithoutCheckSumAsync(string auth, int jobid, string filename, string checksum, object userState) {
            if ((this.ChkForExistingWithoutCheckSumOperationCompleted == null)) {
                this.ChkForExistingWithoutCheckSumOperationCompleted = new System.Threading.SendOrPostCallback(this.OnChkForExistingWithoutCheckSumOperationCompleted);
            }
            this.InvokeAsync("ChkForExistingWithoutCheckSum", new object[] {
                        auth,
                        jobid,
                        filename,
                        checksum}, this.ChkForExistingWithoutCheckSumOperationCompleted, userState);
        }
        
        private void OnChkForExistingWithoutCheckSumOperationCompleted(object arg) {
            if ((this.ChkForExistingWithoutCheckSumCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ChkForExistingWithoutCheckSumCompleted(this, new ChkForExistingWithoutCheckSumCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/AboutToSend", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int AboutToSend(string auth, int jobid, string filename, string checksum, bool isDatabase) {
            object[] results = this.Invoke("AboutToSend", new object[] {
                        auth,
                        jobid,
                        filename,
                        checksum,
                        isDatabase});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginAboutToSend(string auth, int jobid, string filename, string checksum, bool isDatabase, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AboutToSend", new object[] {
                        auth,
                        jobid,
                        filename,
                        checksum,
                        isDatabase}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndAboutToSend(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void AboutToSendAsync(string auth, int jobid, string filename, string checksum, bool isDatabase) {
            this.AboutToSendAsync(auth, jobid, filename, checksum, isDatabase, null);
        }
        
        /// <remarks/>
        public void AboutToSendAsync(string auth, int jobid, string filename, string checksum, bool isDatabase, object userState) {
            if ((this.AboutToSendOperationCompleted == null)) {
                this.AboutToSendOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAboutToSendOperationCompleted);
            }
            this.InvokeAsync("AboutToSend", new object[] {
                        auth,
                        jobid,
                        filename,
                        checksum,
                        isDatabase}, this.AboutToSendOperationCompleted, userState);
        }
        
        private void OnAboutToSendOperationCompleted(object arg) {
            if ((this.AboutToSendCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AboutToSendCompleted(this, new AboutToSendCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/UpdateStatus", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int UpdateStatus(string auth, string jobname, string filename, string status) {
            object[] results = this.Invoke("UpdateStatus", new object[] {
                        auth,
                        jobname,
                        filename,
                        status});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUpdateStatus(string auth, string jobname, string filename, string status, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateStatus", new object[] {
                        auth,
                        jobname,
                        filename,
                        status}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndUpdateStatus(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void UpdateStatusAsync(string auth, string jobname, string filename, string status) {
            this.UpdateStatusAsync(auth, jobname, filename, status, null);
        }
        
        /// <remarks/>
        public void UpdateStatusAsync(string auth, string jobname, string filename, string status, object userState) {
            if ((this.UpdateStatusOperationCompleted == null)) {
                this.UpdateStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateStatusOperationCompleted);
            }
            this.InvokeAsync("UpdateStatus", new object[] {
                        auth,
                        jobname,
                        filename,
                        status}, this.UpdateStatusOperationCompleted, userState);
        }
        
        private void OnUpdateStatusOperationCompleted(object arg) {
            if ((this.UpdateStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateStatusCompleted(this, new UpdateStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/RemoveTempExtension", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool RemoveTempExtension(string auth, int serverItemID, string tempExtension) {
            object[] results = this.Invoke("RemoveTempExtension", new object[] {
                        auth,
                        serverItemID,
                        tempExtension});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRemoveTempExtension(string auth, int serverItemID, string tempExtension, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RemoveTempExtension", new object[] {
                        auth,
                        serverItemID,
                        tempExtension}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndRemoveTempExtension(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void RemoveTempExtensionAsync(string auth, int serverItemID, string tempExtension) {
            this.RemoveTempExtensionAsync(auth, serverItemID, tempExtension, null);
        }
        
        /// <remarks/>
        public void RemoveTempExtensionAsync(string auth, int serverItemID, string tempExtension, object userState) {
            if ((this.RemoveTempExtensionOperationCompleted == null)) {
                this.RemoveTempExtensionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRemoveTempExtensionOperationCompleted);
            }
            this.InvokeAsync("RemoveTempExtension", new object[] {
                        auth,
                        serverItemID,
                        tempExtension}, this.RemoveTempExtensionOperationCompleted, userState);
        }
        
        private void OnRemoveTempExtensionOperationCompleted(object arg) {
            if ((this.RemoveTempExtensionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RemoveTempExtensionCompleted(this, new RemoveTempExtensionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/HaveSent", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool HaveSent(string auth, int id) {
            object[] results = this.Invoke("HaveSent", new object[] {
                        auth,
                        id});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginHaveSent(string auth, int id, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("HaveSent", new object[] {
                        auth,
                        id}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndHaveSent(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void HaveSentAsync(string auth, int id) {
            this.HaveSentAsync(auth, id, null);
        }
        
        /// <remarks/>
        public void HaveSentAsync(string auth, int id, object userState) {
            if ((this.HaveSentOperationCompleted == null)) {
                this.HaveSentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHaveSentOperationCompleted);
            }
            this.InvokeAsync("HaveSent", new object[] {
                        auth,
                        id}, this.HaveSentOperationCompleted, userState);
        }
        
        private void OnHaveSentOperationCompleted(object arg) {
            if ((this.HaveSentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.HaveSentCompleted(this, new HaveSentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/DoesFileExist", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DoesFileExist(string auth, int serverBackupJobItemID) {
            object[] results = this.Invoke("DoesFileExist", new object[] {
                        auth,
                        serverBackupJobItemID});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDoesFileExist(string auth, int serverBackupJobItemID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DoesFileExist", new object[] {
                        auth,
                        serverBackupJobItemID}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndDoesFileExist(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void DoesFileExistAsync(string auth, int serverBackupJobItemID) {
            this.DoesFileExistAsync(auth, serverBackupJobItemID, null);
        }
        
        /// <remarks/>
        public void DoesFileExistAsync(string auth, int serverBackupJobItemID, object userState) {
            if ((this.DoesFileExistOperationCompleted == null)) {
                this.DoesFileExistOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDoesFileExistOperationCompleted);
            }
            this.InvokeAsync("DoesFileExist", new object[] {
                        auth,
                        serverBackupJobItemID}, this.DoesFileExistOperationCompleted, userState);
        }
        
        private void OnDoesFileExistOperationCompleted(object arg) {
            if ((this.DoesFileExistCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DoesFileExistCompleted(this, new DoesFileExistCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/GetFileName", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetFileName(string auth, int serverBackupJobItemID) {
            object[] results = this.Invoke("GetFileName", new object[] {
                        auth,
                        serverBackupJobItemID});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetFileName(string auth, int serverBackupJobItemID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetFileName", new object[] {
                        auth,
                        serverBackupJobItemID}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetFileName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetFileNameAsync(string auth, int serverBackupJobItemID) {
            this.GetFileNameAsync(auth, serverBackupJobItemID, null);
        }
        
        /// <remarks/>
        public void GetFileNameAsync(string auth, int serverBackupJobItemID, object userState) {
            if ((this.GetFileNameOperationCompleted == null)) {
                this.GetFileNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetFileNameOperationCompleted);
            }
            this.InvokeAsync("GetFileName", new object[] {
                        auth,
                        serverBackupJobItemID}, this.GetFileNameOperationCompleted, userState);
        }
        
        private void OnGetFileNameOperationCompleted(object arg) {
            if ((this.GetFileNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetFileNameCompleted(this, new GetFileNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/GetFileLocation", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetFileLocation(string auth, int serverBackupJobItemID) {
            object[] results = this.Invoke("GetFileLocation", new object[] {
                        auth,
                        serverBackupJobItemID});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetFileLocation(string auth, int serverBackupJobItemID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetFileLocation", new object[] {
                        auth,
                        serverBackupJobItemID}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetFileLocation(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetFileLocationAsync(string auth, int serverBackupJobItemID) {
            this.GetFileLocationAsync(auth, serverBackupJobItemID, null);
        }
        
        /// <remarks/>
        public void GetFileLocationAsync(string auth, int serverBackupJobItemID, object userState) {
            if ((this.GetFileLocationOperationCompleted == null)) {
                this.GetFileLocationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetFileLocationOperationCompleted);
            }
            this.InvokeAsync("GetFileLocation", new object[] {
                        auth,
                        serverBackupJobItemID}, this.GetFileLocationOperationCompleted, userState);
        }
        
        private void OnGetFileLocationOperationCompleted(object arg) {
            if ((this.GetFileLocationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetFileLocationCompleted(this, new GetFileLocationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/DeleteFileIfNotRequiredForAnyOtherBackups", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DeleteFileIfNotRequiredForAnyOtherBackups(string auth, int serverBackupJobItemID) {
            object[] results = this.Invoke("DeleteFileIfNotRequiredForAnyOtherBackups", new object[] {
                        auth,
                        serverBackupJobItemID});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDeleteFileIfNotRequiredForAnyOtherBackups(string auth, int serverBackupJobItemID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeleteFileIfNotRequiredForAnyOtherBackups", new object[] {
                        auth,
                        serverBackupJobItemID}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndDeleteFileIfNotRequiredForAnyOtherBackups(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void DeleteFileIfNotRequiredForAnyOtherBackupsAsync(string auth, int serverBackupJobItemID) {
            this.DeleteFileIfNotRequiredForAnyOtherBackupsAsync(auth, serverBackupJobItemID, null);
        }
        
        /// <remarks/>
        public void DeleteFileIfNotRequiredForAnyOtherBackupsAsync(string auth, int serverBackupJobItemID, object userState) {
            if ((this.DeleteFileIfNotRequiredForAnyOtherBackupsOperationCompleted == null)) {
                this.DeleteFileIfNotRequiredForAnyOtherBackupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteFileIfNotRequiredForAnyOtherBackupsOperationCompleted);
            }
            this.InvokeAsync("DeleteFileIfNotRequiredForAnyOtherBackups", new object[] {
                        auth,
                        serverBackupJobItemID}, this.DeleteFileIfNotRequiredForAnyOtherBackupsOperationCompleted, userState);
        }
        
        private void OnDeleteFileIfNotRequiredForAnyOtherBackupsOperationCompleted(object arg) {
            if ((this.DeleteFileIfNotRequiredForAnyOtherBackupsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteFileIfNotRequiredForAnyOtherBackupsCompleted(this, new DeleteFileIfNotRequiredForAnyOtherBackupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/DeleteJob", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DeleteJob(string auth, int serverBackupJobID) {
            this.Invoke("DeleteJob", new object[] {
                        auth,
                        serverBackupJobID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDeleteJob(string auth, int serverBackupJobID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeleteJob", new object[] {
                        auth,
                        serverBackupJobID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndDeleteJob(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void DeleteJobAsync(string auth, int serverBackupJobID) {
            this.DeleteJobAsync(auth, serverBackupJobID, null);
        }
        
        /// <remarks/>
        public void DeleteJobAsync(string auth, int serverBackupJobID, object userState) {
            if ((this.DeleteJobOperationCompleted == null)) {
                this.DeleteJobOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteJobOperationCompleted);
            }
            this.InvokeAsync("DeleteJob", new object[] {
                        auth,
                        serverBackupJobID}, this.DeleteJobOperationCompleted, userState);
        }
        
        private void OnDeleteJobOperationCompleted(object arg) {
            if ((this.DeleteJobCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteJobCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/DoesFolderExist", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DoesFolderExist(string auth, int serverBackupJobID) {
            object[] results = this.Invoke("DoesFolderExist", new object[] {
                        auth,
                        serverBackupJobID});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDoesFolderExist(string auth, int serverBackupJobID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DoesFolderExist", new object[] {
                        auth,
                        serverBackupJobID}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndDoesFolderExist(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void DoesFolderExistAsync(string auth, int serverBackupJobID) {
            this.DoesFolderExistAsync(auth, serverBackupJobID, null);
        }
        
        /// <remarks/>
        public void DoesFolderExistAsync(string auth, int serverBackupJobID, object userState) {
            if ((this.DoesFolderExistOperationCompleted == null)) {
                this.DoesFolderExistOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDoesFolderExistOperationCompleted);
            }
            this.InvokeAsync("DoesFolderExist", new object[] {
                        auth,
                        serverBackupJobID}, this.DoesFolderExistOperationCompleted, userState);
        }
        
        private void OnDoesFolderExistOperationCompleted(object arg) {
            if ((this.DoesFolderExistCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DoesFolderExistCompleted(this, new DoesFolderExistCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/DeleteFile", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DeleteFile(string auth, int serverBackupJobItemID) {
            object[] results = this.Invoke("DeleteFile", new object[] {
                        auth,
                        serverBackupJobItemID});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDeleteFile(string auth, int serverBackupJobItemID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeleteFile", new object[] {
                        auth,
                        serverBackupJobItemID}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndDeleteFile(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void DeleteFileAsync(string auth, int serverBackupJobItemID) {
            this.DeleteFileAsync(auth, serverBackupJobItemID, null);
        }
        
        /// <remarks/>
        public void DeleteFileAsync(string auth, int serverBackupJobItemID, object userState) {
            if ((this.DeleteFileOperationCompleted == null)) {
                this.DeleteFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteFileOperationCompleted);
            }
            this.InvokeAsync("DeleteFile", new object[] {
                        auth,
                        serverBackupJobItemID}, this.DeleteFileOperationCompleted, userState);
        }
        
        private void OnDeleteFileOperationCompleted(object arg) {
            if ((this.DeleteFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteFileCompleted(this, new DeleteFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/GetListOfJobs", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerBackupJobContainer[] GetListOfJobs(string auth, int GarroraCustomerID) {
            object[] results = this.Invoke("GetListOfJobs", new object[] {
                        auth,
                        GarroraCustomerID});
            return ((ServerBackupJobContainer[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetListOfJobs(string auth, int GarroraCustomerID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetListOfJobs", new object[] {
                        auth,
                        GarroraCustomerID}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerBackupJobContainer[] EndGetListOfJobs(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerBackupJobContainer[])(results[0]));
        }
        
        /// <remarks/>
        public void GetListOfJobsAsync(string auth, int GarroraCustomerID) {
            this.GetListOfJobsAsync(auth, GarroraCustomerID, null);
        }
        
        /// <remarks/>
        public void GetListOfJobsAsync(string auth, int GarroraCustomerID, object userState) {
            if ((this.GetListOfJobsOperationCompleted == null)) {
                this.GetListOfJobsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetListOfJobsOperationCompleted);
            }
            this.InvokeAsync("GetListOfJobs", new object[] {
                        auth,
                        GarroraCustomerID}, this.GetListOfJobsOperationCompleted, userState);
        }
        
        private void OnGetListOfJobsOperationCompleted(object arg) {
            if ((this.GetListOfJobsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetListOfJobsCompleted(this, new GetListOfJobsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrora4soap.talbevel.com/GetListOfJobItems", RequestNamespace="http://garrora4soap.talbevel.com/", ResponseNamespace="http://garrora4soap.talbevel.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerBackupJobItemContainer[] GetListOfJobItems(string auth, int serverBackupJobID) {
            object[] results = this.Invoke("GetListOfJobItems", new object[] {
                        auth,
                        serverBackupJobID});
            return ((ServerBackupJobItemContainer[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetListOfJobItems(string auth, int serverBackupJobID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetListOfJobItems", new object[] {
                        auth,
                        serverBackupJobID}, callback, asyncState);
        }
        
        /// <remarks/>
        public ServerBackupJobItemContainer[] EndGetListOfJobItems(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerBackupJobItemContainer[])(results[0]));
        }
        
        /// <remarks/>
        public void GetListOfJobItemsAsync(string auth, int serverBackupJobID) {
            this.GetListOfJobItemsAsync(auth, serverBackupJobID, null);
        }
        
        /// <remarks/>
        public void GetListOfJobItemsAsync(string auth, int serverBackupJobID, object userState) {
            if ((this.GetListOfJobItemsOperationCompleted == null)) {
                this.GetListOfJobItemsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetListOfJobItemsOperationCompleted);
            }
            this.InvokeAsync("GetListOfJobItems", new object[] {
                        auth,
                        serverBackupJobID}, this.GetListOfJobItemsOperationCompleted, userState);
        }
        
        private void OnGetListOfJobItemsOperationCompleted(object arg) {
            if ((this.GetListOfJobItemsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetListOfJobItemsCompleted(this, new GetListOfJobItemsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
}
