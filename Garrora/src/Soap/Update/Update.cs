namespace Garrora.Soap.Update {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="UpdateSoap", Namespace="http://update-service.example/")]
    public class Update : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback SOAPVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback CoreVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback AccountManagerNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback ELLATRAAccountManagerNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback GarroraCoverExpiryDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback LastestVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback LatestVersion2OperationCompleted;
        
        private System.Threading.SendOrPostCallback LatestVersion3OperationCompleted;
        
        private System.Threading.SendOrPostCallback LatestVersion4OperationCompleted;
        
        private System.Threading.SendOrPostCallback LatestVersion5OperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateFile2OperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateFile3OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUpdateInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUpdateInfo2OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUpdateInfo3OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUpdatePackagesOperationCompleted;
        
        private System.Threading.SendOrPostCallback EditUpdatePackageOperationCompleted;
        
        private System.Threading.SendOrPostCallback TestTeamsNotificationOperationCompleted;
        
        private System.Threading.SendOrPostCallback EditUpdatePackage_ChunkPayloadOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteUpdatePackageOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUpdatePermissionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback EditUpdatePermissionOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteUpdatePermissionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUpdateUrlOperationCompleted;
        
        private System.Threading.SendOrPostCallback SearchCompaniesOperationCompleted;
        
        public Update() {
            this.Url = "http://update-service.example/service/Update.asmx";
        }
        
        public event SOAPVersionCompletedEventHandler SOAPVersionCompleted;
        
        public event CoreVersionCompletedEventHandler CoreVersionCompleted;
        
        public event AccountManagerNameCompletedEventHandler AccountManagerNameCompleted;
        
        public event ELLATRAAccountManagerNameCompletedEventHandler ELLATRAAccountManagerNameCompleted;
        
        public event GarroraCoverExpiryDateCompletedEventHandler GarroraCoverExpiryDateCompleted;
        
        public event LastestVersionCompletedEventHandler LastestVersionCompleted;
        
        public event LatestVersion2CompletedEventHandler LatestVersion2Completed;
        
        public event LatestVersion3CompletedEventHandler LatestVersion3Completed;
        
        public event LatestVersion4CompletedEventHandler LatestVersion4Completed;
        
        public event LatestVersion5CompletedEventHandler LatestVersion5Completed;
        
        public event UpdateFileCompletedEventHandler UpdateFileCompleted;
        
        public event UpdateFile2CompletedEventHandler UpdateFile2Completed;
        
        public event UpdateFile3CompletedEventHandler UpdateFile3Completed;
        
        public event GetUpdateInfoCompletedEventHandler GetUpdateInfoCompleted;
        
        public event GetUpdateInfo2CompletedEventHandler GetUpdateInfo2Completed;
        
        public event GetUpdateInfo3CompletedEventHandler GetUpdateInfo3Completed;
        
        public event GetUpdatePackagesCompletedEventHandler GetUpdatePackagesCompleted;
        
        public event EditUpdatePackageCompletedEventHandler EditUpdatePackageCompleted;
        
        public event TestTeamsNotificationCompletedEventHandler TestTeamsNotificationCompleted;
        
        public event EditUpdatePackage_ChunkPayloadCompletedEventHandler EditUpdatePackage_ChunkPayloadCompleted;
        
        public event DeleteUpdatePackageCompletedEventHandler DeleteUpdatePackageCompleted;
        
        public event GetUpdatePermissionsCompletedEventHandler GetUpdatePermissionsCompleted;
        
        public event EditUpdatePermissionCompletedEventHandler EditUpdatePermissionCompleted;
        
        public event DeleteUpdatePermissionCompletedEventHandler DeleteUpdatePermissionCompleted;
        
        public event GetUpdateUrlCompletedEventHandler GetUpdateUrlCompleted;
        
        public event SearchCompaniesCompletedEventHandler SearchCompaniesCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/SOAPVersion", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SOAPVersion(string auth) {
            object[] results = this.Invoke("SOAPVersion", new object[] {
                        auth});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginSOAPVersion(string auth, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SOAPVersion", new object[] {
                        auth}, callback, asyncState);
        }
        
        public string EndSOAPVersion(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void SOAPVersionAsync(string auth) {
            this.SOAPVersionAsync(auth, null);
        }
        
        public void SOAPVersionAsync(string auth, object userState) {
            if ((this.SOAPVersionOperationCompleted == null)) {
                this.SOAPVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSOAPVersionOperationCompleted);
            }
            this.InvokeAsync("SOAPVersion", new object[] {
                        auth}, this.SOAPVersionOperationCompleted, userState);
        }
        
        private void OnSOAPVersionOperationCompleted(object arg) {
            if ((this.SOAPVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SOAPVersionCompleted(this, new SOAPVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/CoreVersion", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CoreVersion(string auth) {
            object[] results = this.Invoke("CoreVersion", new object[] {
                        auth});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginCoreVersion(string auth, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CoreVersion", new object[] {
                        auth}, callback, asyncState);
        }
        
        public string EndCoreVersion(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void CoreVersionAsync(string auth) {
            this.CoreVersionAsync(auth, null);
        }
        
        public void CoreVersionAsync(string auth, object userState) {
            if ((this.CoreVersionOperationCompleted == null)) {
                this.CoreVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCoreVersionOperationCompleted);
            }
            this.InvokeAsync("CoreVersion", new object[] {
                        auth}, this.CoreVersionOperationCompleted, userState);
        }
        
        private void OnCoreVersionOperationCompleted(object arg) {
            if ((this.CoreVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CoreVersionCompleted(this, new CoreVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/AccountManagerName", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string AccountManagerName(string auth, string productCode) {
            object[] results = this.Invoke("AccountManagerName", new object[] {
                        auth,
                        productCode});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginAccountManagerName(string auth, string productCode, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AccountManagerName", new object[] {
                        auth,
                        productCode}, callback, asyncState);
        }
        
        public string EndAccountManagerName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void AccountManagerNameAsync(string auth, string productCode) {
            this.AccountManagerNameAsync(auth, productCode, null);
        }
        
        public void AccountManagerNameAsync(string auth, string productCode, object userState) {
            if ((this.AccountManagerNameOperationCompleted == null)) {
                this.AccountManagerNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAccountManagerNameOperationCompleted);
            }
            this.InvokeAsync("AccountManagerName", new object[] {
                        auth,
                        productCode}, this.AccountManagerNameOperationCompleted, userState);
        }
        
        private void OnAccountManagerNameOperationCompleted(object arg) {
            if ((this.AccountManagerNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AccountManagerNameCompleted(this, new AccountManagerNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/ELLATRAAccountManagerName", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ELLATRAAccountManagerName(string auth, string productCode) {
            object[] results = this.Invoke("ELLATRAAccountManagerName", new object[] {
                        auth,
                        productCode});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginELLATRAAccountManagerName(string auth, string productCode, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ELLATRAAccountManagerName", new object[] {
                        auth,
                        productCode}, callback, asyncState);
        }
        
        public string EndELLATRAAccountManagerName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void ELLATRAAccountManagerNameAsync(string auth, string productCode) {
            this.ELLATRAAccountManagerNameAsync(auth, productCode, null);
        }
        
        public void ELLATRAAccountManagerNameAsync(string auth, string productCode, object userState) {
            if ((this.ELLATRAAccountManagerNameOperationCompleted == null)) {
                this.ELLATRAAccountManagerNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnELLATRAAccountManagerNameOperationCompleted);
            }
            this.InvokeAsync("ELLATRAAccountManagerName", new object[] {
                        auth,
                        productCode}, this.ELLATRAAccountManagerNameOperationCompleted, userState);
        }
        
        private void OnELLATRAAccountManagerNameOperationCompleted(object arg) {
            if ((this.ELLATRAAccountManagerNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ELLATRAAccountManagerNameCompleted(this, new ELLATRAAccountManagerNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/GarroraCoverExpiryDate", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> GarroraCoverExpiryDate(string auth, string productCode) {
            object[] results = this.Invoke("GarroraCoverExpiryDate", new object[] {
                        auth,
                        productCode});
            return ((System.Nullable<System.DateTime>)(results[0]));
        }
        
        public System.IAsyncResult BeginGarroraCoverExpiryDate(string auth, string productCode, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GarroraCoverExpiryDate", new object[] {
                        auth,
                        productCode}, callback, asyncState);
        }
        
        public System.Nullable<System.DateTime> EndGarroraCoverExpiryDate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Nullable<System.DateTime>)(results[0]));
        }
        
        public void GarroraCoverExpiryDateAsync(string auth, string productCode) {
            this.GarroraCoverExpiryDateAsync(auth, productCode, null);
        }
        
        public void GarroraCoverExpiryDateAsync(string auth, string productCode, object userState) {
            if ((this.GarroraCoverExpiryDateOperationCompleted == null)) {
                this.GarroraCoverExpiryDateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGarroraCoverExpiryDateOperationCompleted);
            }
            this.InvokeAsync("GarroraCoverExpiryDate", new object[] {
                        auth,
                        productCode}, this.GarroraCoverExpiryDateOperationCompleted, userState);
        }
        
        private void OnGarroraCoverExpiryDateOperationCompleted(object arg) {
            if ((this.GarroraCoverExpiryDateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GarroraCoverExpiryDateCompleted(this, new GarroraCoverExpiryDateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/LastestVersion", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string LastestVersion(string auth, eMajorFlavour product, bool isGarroraRunningInDebugMode) {
            object[] results = this.Invoke("LastestVersion", new object[] {
                        auth,
                        product,
                        isGarroraRunningInDebugMode});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginLastestVersion(string auth, eMajorFlavour product, bool isGarroraRunningInDebugMode, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LastestVersion", new object[] {
                        auth,
                        product,
                        isGarroraRunningInDebugMode}, callback, asyncState);
        }
        
        public string EndLastestVersion(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void LastestVersionAsync(string auth, eMajorFlavour product, bool isGarroraRunningInDebugMode) {
            this.LastestVersionAsync(auth, product, isGarroraRunningInDebugMode, null);
        }
        
        public void LastestVersionAsync(string auth, eMajorFlavour product, bool isGarroraRunningInDebugMode, object userState) {
            if ((this.LastestVersionOperationCompleted == null)) {
                this.LastestVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLastestVersionOperationCompleted);
            }
            this.InvokeAsync("LastestVersion", new object[] {
                        auth,
                        product,
                        isGarroraRunningInDebugMode}, this.LastestVersionOperationCompleted, userState);
        }
        
        private void OnLastestVersionOperationCompleted(object arg) {
            if ((this.LastestVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LastestVersionCompleted(this, new LastestVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/LatestVersion2", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string LatestVersion2(string auth, ref bool okayToDownload, ref string returnMessage, string companyName, string productCode, string version, eMajorFlavour product, bool isGarroraRunningInDebugMode) {
            object[] results = this.Invoke("LatestVersion2", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        version,
                        product,
                        isGarroraRunningInDebugMode});
            okayToDownload = ((bool)(results[1]));
            returnMessage = ((string)(results[2]));
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginLatestVersion2(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, string version, eMajorFlavour product, bool isGarroraRunningInDebugMode, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LatestVersion2", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        version,
                        product,
                        isGarroraRunningInDebugMode}, callback, asyncState);
        }
        
        public string EndLatestVersion2(System.IAsyncResult asyncResult, out bool okayToDownload, out string returnMessage) {
            object[] results = this.EndInvoke(asyncResult);
            okayToDownload = ((bool)(results[1]));
            returnMessage = ((string)(results[2]));
            return ((string)(results[0]));
        }
        
        public void LatestVersion2Async(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, string version, eMajorFlavour product, bool isGarroraRunningInDebugMode) {
            this.LatestVersion2Async(auth, okayToDownload, returnMessage, companyName, productCode, version, product, isGarroraRunningInDebugMode, null);
        }
        
        public void LatestVersion2Async(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, string version, eMajorFlavour product, bool isGarroraRunningInDebugMode, object userState) {
            if ((this.LatestVersion2OperationCompleted == null)) {
                this.LatestVersion2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnLatestVersion2OperationCompleted);
            }
            this.InvokeAsync("LatestVersion2", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        version,
                        product,
                        isGarroraRunningInDebugMode}, this.LatestVersion2OperationCompleted, userState);
        }
        
        private void OnLatestVersion2OperationCompleted(object arg) {
            if ((this.LatestVersion2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LatestVersion2Completed(this, new LatestVersion2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/LatestVersion3", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string LatestVersion3(string auth, ref bool okayToDownload, ref string returnMessage, string companyName, string productCode, string version, eMajorFlavour product, bool isGarroraRunningInDebugMode, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ref System.Nullable<System.DateTime> garroraCoverExpiryDate, ref string accountManager) {
            object[] results = this.Invoke("LatestVersion3", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        version,
                        product,
                        isGarroraRunningInDebugMode,
                        garroraCoverExpiryDate,
                        accountManager});
            okayToDownload = ((bool)(results[1]));
            returnMessage = ((string)(results[2]));
            garroraCoverExpiryDate = ((System.Nullable<System.DateTime>)(results[3]));
            accountManager = ((string)(results[4]));
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginLatestVersion3(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, string version, eMajorFlavour product, bool isGarroraRunningInDebugMode, System.Nullable<System.DateTime> garroraCoverExpiryDate, string accountManager, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LatestVersion3", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        version,
                        product,
                        isGarroraRunningInDebugMode,
                        garroraCoverExpiryDate,
                        accountManager}, callback, asyncState);
        }
        
        public string EndLatestVersion3(System.IAsyncResult asyncResult, out bool okayToDownload, out string returnMessage, out System.Nullable<System.DateTime> garroraCoverExpiryDate, out string accountManager) {
            object[] results = this.EndInvoke(asyncResult);
            okayToDownload = ((bool)(results[1]));
            returnMessage = ((string)(results[2]));
            garroraCoverExpiryDate = ((System.Nullable<System.DateTime>)(results[3]));
            accountManager = ((string)(results[4]));
            return ((string)(results[0]));
        }
        
        public void LatestVersion3Async(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, string version, eMajorFlavour product, bool isGarroraRunningInDebugMode, System.Nullable<System.DateTime> garroraCoverExpiryDate, string accountManager) {
            this.LatestVersion3Async(auth, okayToDownload, returnMessage, companyName, productCode, version, product, isGarroraRunningInDebugMode, garroraCoverExpiryDate, accountManager, null);
        }
        
        public void LatestVersion3Async(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, string version, eMajorFlavour product, bool isGarroraRunningInDebugMode, System.Nullable<System.DateTime> garroraCoverExpiryDate, string accountManager, object userState) {
            if ((this.LatestVersion3OperationCompleted == null)) {
                this.LatestVersion3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnLatestVersion3OperationCompleted);
            }
            this.InvokeAsync("LatestVersion3", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        version,
                        product,
                        isGarroraRunningInDebugMode,
                        garroraCoverExpiryDate,
                        accountManager}, this.LatestVersion3OperationCompleted, userState);
        }
        
        private void OnLatestVersion3OperationCompleted(object arg) {
            if ((this.LatestVersion3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LatestVersion3Completed(this, new LatestVersion3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/LatestVersion4", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string LatestVersion4(string auth, ref bool okayToDownload, ref string returnMessage, string companyName, string productCode, string version, string strProduct, bool isGarroraRunningInDebugMode, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ref System.Nullable<System.DateTime> garroraCoverExpiryDate, ref string accountManager) {
            object[] results = this.Invoke("LatestVersion4", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        version,
                        strProduct,
                        isGarroraRunningInDebugMode,
                        garroraCoverExpiryDate,
                        accountManager});
            okayToDownload = ((bool)(results[1]));
            returnMessage = ((string)(results[2]));
            garroraCoverExpiryDate = ((System.Nullable<System.DateTime>)(results[3]));
            accountManager = ((string)(results[4]));
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginLatestVersion4(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, string version, string strProduct, bool isGarroraRunningInDebugMode, System.Nullable<System.DateTime> garroraCoverExpiryDate, string accountManager, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LatestVersion4", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        version,
                        strProduct,
                        isGarroraRunningInDebugMode,
                        garroraCoverExpiryDate,
                        accountManager}, callback, asyncState);
        }
        
        public string EndLatestVersion4(System.IAsyncResult asyncResult, out bool okayToDownload, out string returnMessage, out System.Nullable<System.DateTime> garroraCoverExpiryDate, out string accountManager) {
            object[] results = this.EndInvoke(asyncResult);
            okayToDownload = ((bool)(results[1]));
            returnMessage = ((string)(results[2]));
            garroraCoverExpiryDate = ((System.Nullable<System.DateTime>)(results[3]));
            accountManager = ((string)(results[4]));
            return ((string)(results[0]));
        }
        
        public void LatestVersion4Async(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, string version, string strProduct, bool isGarroraRunningInDebugMode, System.Nullable<System.DateTime> garroraCoverExpiryDate, string accountManager) {
            this.LatestVersion4Async(auth, okayToDownload, returnMessage, companyName, productCode, version, strProduct, isGarroraRunningInDebugMode, garroraCoverExpiryDate, accountManager, null);
        }
        
        public void LatestVersion4Async(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, string version, string strProduct, bool isGarroraRunningInDebugMode, System.Nullable<System.DateTime> garroraCoverExpiryDate, string accountManager, object userState) {
            if ((this.LatestVersion4OperationCompleted == null)) {
                this.LatestVersion4OperationCompleted = new System.Threading.SendOrPostCallback(this.OnLatestVersion4OperationCompleted);
            }
            this.InvokeAsync("LatestVersion4", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        version,
                        strProduct,
                        isGarroraRunningInDebugMode,
                        garroraCoverExpiryDate,
                        accountManager}, this.LatestVersion4OperationCompleted, userState);
        }
        
        private void OnLatestVersion4OperationCompleted(object arg) {
            if ((this.LatestVersion4Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LatestVersion4Completed(this, new LatestVersion4CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/LatestVersion5", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string LatestVersion5(string auth, ref bool okayToDownload, ref string returnMessage, string companyName, string productCode, string version, string garroraVersion, string strProduct, bool isGarroraRunningInDebugMode, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ref System.Nullable<System.DateTime> garroraCoverExpiryDate, ref string accountManager) {
            object[] results = this.Invoke("LatestVersion5", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        version,
                        garroraVersion,
                        strProduct,
                        isGarroraRunningInDebugMode,
                        garroraCoverExpiryDate,
                        accountManager});
            okayToDownload = ((bool)(results[1]));
            returnMessage = ((string)(results[2]));
            garroraCoverExpiryDate = ((System.Nullable<System.DateTime>)(results[3]));
            accountManager = ((string)(results[4]));
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginLatestVersion5(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, string version, string garroraVersion, string strProduct, bool isGarroraRunningInDebugMode, System.Nullable<System.DateTime> garroraCoverExpiryDate, string accountManager, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LatestVersion5", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        version,
                        garroraVersion,
                        strProduct,
                        isGarroraRunningInDebugMode,
                        garroraCoverExpiryDate,
                        accountManager}, callback, asyncState);
        }
        
        public string EndLatestVersion5(System.IAsyncResult asyncResult, out bool okayToDownload, out string returnMessage, out System.Nullable<System.DateTime> garroraCoverExpiryDate, out string accountManager) {
            object[] results = this.EndInvoke(asyncResult);
            okayToDownload = ((bool)(results[1]));
            returnMessage = ((string)(results[2]));
            garroraCoverExpiryDate = ((System.Nullable<System.DateTime>)(results[3]));
            accountManager = ((string)(results[4]));
            return ((string)(results[0]));
        }
        
        public void LatestVersion5Async(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, string version, string garroraVersion, string strProduct, bool isGarroraRunningInDebugMode, System.Nullable<System.DateTime> garroraCoverExpiryDate, string accountManager) {
            this.LatestVersion5Async(auth, okayToDownload, returnMessage, companyName, productCode, version, garroraVersion, strProduct, isGarroraRunningInDebugMode, garroraCoverExpiryDate, accountManager, null);
        }
        
        public void LatestVersion5Async(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, string version, string garroraVersion, string strProduct, bool isGarroraRunningInDebugMode, System.Nullable<System.DateTime> garroraCoverExpiryDate, string accountManager, object userState) {
            if ((this.LatestVersion5OperationCompleted == null)) {
                this.LatestVersion5OperationCompleted = new System.Threading.SendOrPostCallback(this.OnLatestVersion5OperationCompleted);
            }
            this.InvokeAsync("LatestVersion5", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        version,
                        garroraVersion,
                        strProduct,
                        isGarroraRunningInDebugMode,
                        garroraCoverExpiryDate,
                        accountManager}, this.LatestVersion5OperationCompleted, userState);
        }
        
        private void OnLatestVersion5OperationCompleted(object arg) {
            if ((this.LatestVersion5Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LatestVersion5Completed(this, new LatestVersion5CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/UpdateFile", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateFile(string auth, eMajorFlavour product, string version, bool isGarroraRunningInDebugMode, int bits) {
            object[] results = this.Invoke("UpdateFile", new object[] {
                        auth,
                        product,
                        version,
                        isGarroraRunningInDebugMode,
                        bits});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginUpdateFile(string auth, eMajorFlavour product, string version, bool isGarroraRunningInDebugMode, int bits, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateFile", new object[] {
                        auth,
                        product,
                        version,
                        isGarroraRunningInDebugMode,
                        bits}, callback, asyncState);
        }
        
        public string EndUpdateFile(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void UpdateFileAsync(string auth, eMajorFlavour product, string version, bool isGarroraRunningInDebugMode, int bits) {
            this.UpdateFileAsync(auth, product, version, isGarroraRunningInDebugMode, bits, null);
        }
        
        public void UpdateFileAsync(string auth, eMajorFlavour product, string version, bool isGarroraRunningInDebugMode, int bits, object userState) {
            if ((this.UpdateFileOperationCompleted == null)) {
                this.UpdateFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateFileOperationCompleted);
            }
            this.InvokeAsync("UpdateFile", new object[] {
                        auth,
                        product,
                        version,
                        isGarroraRunningInDebugMode,
                        bits}, this.UpdateFileOperationCompleted, userState);
        }
        
        private void OnUpdateFileOperationCompleted(object arg) {
            if ((this.UpdateFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateFileCompleted(this, new UpdateFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/UpdateFile2", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateFile2(string auth, ref bool okayToDownload, ref string returnMessage, string companyName, string productCode, eMajorFlavour product, string version, bool isGarroraRunningInDebugMode, int bits) {
            object[] results = this.Invoke("UpdateFile2", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        product,
                        version,
                        isGarroraRunningInDebugMode,
                        bits});
            okayToDownload = ((bool)(results[1]));
            returnMessage = ((string)(results[2]));
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginUpdateFile2(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, eMajorFlavour product, string version, bool isGarroraRunningInDebugMode, int bits, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateFile2", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        product,
                        version,
                        isGarroraRunningInDebugMode,
                        bits}, callback, asyncState);
        }
        
        public string EndUpdateFile2(System.IAsyncResult asyncResult, out bool okayToDownload, out string returnMessage) {
            object[] results = this.EndInvoke(asyncResult);
            okayToDownload = ((bool)(results[1]));
            returnMessage = ((string)(results[2]));
            return ((string)(results[0]));
        }
        
        public void UpdateFile2Async(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, eMajorFlavour product, string version, bool isGarroraRunningInDebugMode, int bits) {
            this.UpdateFile2Async(auth, okayToDownload, returnMessage, companyName, productCode, product, version, isGarroraRunningInDebugMode, bits, null);
        }
        
        public void UpdateFile2Async(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, eMajorFlavour product, string version, bool isGarroraRunningInDebugMode, int bits, object userState) {
            if ((this.UpdateFile2OperationCompleted == null)) {
                this.UpdateFile2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateFile2OperationCompleted);
            }
            this.InvokeAsync("UpdateFile2", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        product,
                        version,
                        isGarroraRunningInDebugMode,
                        bits}, this.UpdateFile2OperationCompleted, userState);
        }
        
        private void OnUpdateFile2OperationCompleted(object arg) {
            if ((this.UpdateFile2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateFile2Completed(this, new UpdateFile2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/UpdateFile3", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateFile3(string auth, ref bool okayToDownload, ref string returnMessage, string companyName, string productCode, string strProduct, string version, bool isGarroraRunningInDebugMode, int bits) {
            object[] results = this.Invoke("UpdateFile3", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        strProduct,
                        version,
                        isGarroraRunningInDebugMode,
                        bits});
            okayToDownload = ((bool)(results[1]));
            returnMessage = ((string)(results[2]));
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginUpdateFile3(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, string strProduct, string version, bool isGarroraRunningInDebugMode, int bits, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateFile3", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        strProduct,
                        version,
                        isGarroraRunningInDebugMode,
                        bits}, callback, asyncState);
        }
        
        public string EndUpdateFile3(System.IAsyncResult asyncResult, out bool okayToDownload, out string returnMessage) {
            object[] results = this.EndInvoke(asyncResult);
            okayToDownload = ((bool)(results[1]));
            returnMessage = ((string)(results[2]));
            return ((string)(results[0]));
        }
        
        public void UpdateFile3Async(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, string strProduct, string version, bool isGarroraRunningInDebugMode, int bits) {
            this.UpdateFile3Async(auth, okayToDownload, returnMessage, companyName, productCode, strProduct, version, isGarroraRunningInDebugMode, bits, null);
        }
        
        public void UpdateFile3Async(string auth, bool okayToDownload, string returnMessage, string companyName, string productCode, string strProduct, string version, bool isGarroraRunningInDebugMode, int bits, object userState) {
            if ((this.UpdateFile3OperationCompleted == null)) {
                this.UpdateFile3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateFile3OperationCompleted);
            }
            this.InvokeAsync("UpdateFile3", new object[] {
                        auth,
                        okayToDownload,
                        returnMessage,
                        companyName,
                        productCode,
                        strProduct,
                        version,
                        isGarroraRunningInDebugMode,
                        bits}, this.UpdateFile3OperationCompleted, userState);
        }
        
        private void OnUpdateFile3OperationCompleted(object arg) {
            if ((this.UpdateFile3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateFile3Completed(this, new UpdateFile3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/GetUpdateInfo", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RemoteUpdateQueryResult GetUpdateInfo(string auth, string installedVersion, string customerMainLc, string companyName, eCPUType cpuType) {
            object[] results = this.Invoke("GetUpdateInfo", new object[] {
                        auth,
                        installedVersion,
                        customerMainLc,
                        companyName,
                        cpuType});
            return ((RemoteUpdateQueryResult)(results[0]));
        }
        
        public System.IAsyncResult BeginGetUpdateInfo(string auth, string installedVersion, string customerMainLc, string companyName, eCPUType cpuType, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUpdateInfo", new object[] {
                        auth,
                        installedVersion,
                        customerMainLc,
                        companyName,
                        cpuType}, callback, asyncState);
        }
        
        public RemoteUpdateQueryResult EndGetUpdateInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((RemoteUpdateQueryResult)(results[0]));
        }
        
        public void GetUpdateInfoAsync(string auth, string installedVersion, string customerMainLc, string companyName, eCPUType cpuType) {
            this.GetUpdateInfoAsync(auth, installedVersion, customerMainLc, companyName, cpuType, null);
        }
        
        public void GetUpdateInfoAsync(string auth, string installedVersion, string customerMainLc, string companyName, eCPUType cpuType, object userState) {
            if ((this.GetUpdateInfoOperationCompleted == null)) {
                this.GetUpdateInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUpdateInfoOperationCompleted);
            }
            this.InvokeAsync("GetUpdateInfo", new object[] {
                        auth,
                        installedVersion,
                        customerMainLc,
                        companyName,
                        cpuType}, this.GetUpdateInfoOperationCompleted, userState);
        }
        
        private void OnGetUpdateInfoOperationCompleted(object arg) {
            if ((this.GetUpdateInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUpdateInfoCompleted(this, new GetUpdateInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/GetUpdateInfo2", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RemoteUpdateQueryResult GetUpdateInfo2(string auth, string installedVersion, string customerMainLc, string userLicenceCode, string companyName, eCPUType cpuType) {
            object[] results = this.Invoke("GetUpdateInfo2", new object[] {
                        auth,
                        installedVersion,
                        customerMainLc,
                        userLicenceCode,
                        companyName,
                        cpuType});
            return ((RemoteUpdateQueryResult)(results[0]));
        }
        
        public System.IAsyncResult BeginGetUpdateInfo2(string auth, string installedVersion, string customerMainLc, string userLicenceCode, string companyName, eCPUType cpuType, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUpdateInfo2", new object[] {
                        auth,
                        installedVersion,
                        customerMainLc,
                        userLicenceCode,
                        companyName,
                        cpuType}, callback, asyncState);
        }
        
        public RemoteUpdateQueryResult EndGetUpdateInfo2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((RemoteUpdateQueryResult)(results[0]));
        }
        
        public void GetUpdateInfo2Async(string auth, string installedVersion, string customerMainLc, string userLicenceCode, string companyName, eCPUType cpuType) {
            this.GetUpdateInfo2Async(auth, installedVersion, customerMainLc, userLicenceCode, companyName, cpuType, null);
        }
        
        public void GetUpdateInfo2Async(string auth, string installedVersion, string customerMainLc, string userLicenceCode, string companyName, eCPUType cpuType, object userState) {
            if ((this.GetUpdateInfo2OperationCompleted == null)) {
                this.GetUpdateInfo2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUpdateInfo2OperationCompleted);
            }
            this.InvokeAsync("GetUpdateInfo2", new object[] {
                        auth,
                        installedVersion,
                        customerMainLc,
                        userLicenceCode,
                        companyName,
                        cpuType}, this.GetUpdateInfo2OperationCompleted, userState);
        }
        
        private void OnGetUpdateInfo2OperationCompleted(object arg) {
            if ((this.GetUpdateInfo2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUpdateInfo2Completed(this, new GetUpdateInfo2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/GetUpdateInfo3", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RemoteUpdateQueryResult GetUpdateInfo3(string auth, string installedVersion, string customerMainLc, string userLicenceCode, string companyName, eCPUType cpuType, ref string returnMessage, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ref System.Nullable<System.DateTime> garroraCoverExpiryDate, ref string accountManager) {
            object[] results = this.Invoke("GetUpdateInfo3", new object[] {
                        auth,
                        installedVersion,
                        customerMainLc,
                        userLicenceCode,
                        companyName,
                        cpuType,
                        returnMessage,
                        garroraCoverExpiryDate,
                        accountManager});
            returnMessage = ((string)(results[1]));
            garroraCoverExpiryDate = ((System.Nullable<System.DateTime>)(results[2]));
            accountManager = ((string)(results[3]));
            return ((RemoteUpdateQueryResult)(results[0]));
        }
        
        public System.IAsyncResult BeginGetUpdateInfo3(string auth, string installedVersion, string customerMainLc, string userLicenceCode, string companyName, eCPUType cpuType, string returnMessage, System.Nullable<System.DateTime> garroraCoverExpiryDate, string accountManager, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUpdateInfo3", new object[] {
                        auth,
                        installedVersion,
                        customerMainLc,
                        userLicenceCode,
                        companyName,
                        cpuType,
                        returnMessage,
                        garroraCoverExpiryDate,
                        accountManager}, callback, asyncState);
        }
        
        public RemoteUpdateQueryResult EndGetUpdateInfo3(System.IAsyncResult asyncResult, out string returnMessage, out System.Nullable<System.DateTime> garroraCoverExpiryDate, out string accountManager) {
            object[] results = this.EndInvoke(asyncResult);
            returnMessage = ((string)(results[1]));
            garroraCoverExpiryDate = ((System.Nullable<System.DateTime>)(results[2]));
            accountManager = ((string)(results[3]));
            return ((RemoteUpdateQueryResult)(results[0]));
        }
        
        public void GetUpdateInfo3Async(string auth, string installedVersion, string customerMainLc, string userLicenceCode, string companyName, eCPUType cpuType, string returnMessage, System.Nullable<System.DateTime> garroraCoverExpiryDate, string accountManager) {
            this.GetUpdateInfo3Async(auth, installedVersion, customerMainLc, userLicenceCode, companyName, cpuType, returnMessage, garroraCoverExpiryDate, accountManager, null);
        }
        
        public void GetUpdateInfo3Async(string auth, string installedVersion, string customerMainLc, string userLicenceCode, string companyName, eCPUType cpuType, string returnMessage, System.Nullable<System.DateTime> garroraCoverExpiryDate, string accountManager, object userState) {
            if ((this.GetUpdateInfo3OperationCompleted == null)) {
                this.GetUpdateInfo3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUpdateInfo3OperationCompleted);
            }
            this.InvokeAsync("GetUpdateInfo3", new object[] {
                        auth,
                        installedVersion,
                        customerMainLc,
                        userLicenceCode,
                        companyName,
                        cpuType,
                        returnMessage,
                        garroraCoverExpiryDate,
                        accountManager}, this.GetUpdateInfo3OperationCompleted, userState);
        }
        
        private void OnGetUpdateInfo3OperationCompleted(object arg) {
            if ((this.GetUpdateInfo3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUpdateInfo3Completed(this, new GetUpdateInfo3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/GetUpdatePackages", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SimpleProxyListWrapperOfTUpdatePackage_ProxyTUpdatePackage GetUpdatePackages(string auth) {
            object[] results = this.Invoke("GetUpdatePackages", new object[] {
                        auth});
            return ((SimpleProxyListWrapperOfTUpdatePackage_ProxyTUpdatePackage)(results[0]));
        }
        
        public System.IAsyncResult BeginGetUpdatePackages(string auth, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUpdatePackages", new object[] {
                        auth}, callback, asyncState);
        }
        
        public SimpleProxyListWrapperOfTUpdatePackage_ProxyTUpdatePackage EndGetUpdatePackages(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SimpleProxyListWrapperOfTUpdatePackage_ProxyTUpdatePackage)(results[0]));
        }
        
        public void GetUpdatePackagesAsync(string auth) {
            this.GetUpdatePackagesAsync(auth, null);
        }
        
        public void GetUpdatePackagesAsync(string auth, object userState) {
            if ((this.GetUpdatePackagesOperationCompleted == null)) {
                this.GetUpdatePackagesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUpdatePackagesOperationCompleted);
            }
            this.InvokeAsync("GetUpdatePackages", new object[] {
                        auth}, this.GetUpdatePackagesOperationCompleted, userState);
        }
        
        private void OnGetUpdatePackagesOperationCompleted(object arg) {
            if ((this.GetUpdatePackagesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUpdatePackagesCompleted(this, new GetUpdatePackagesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/EditUpdatePackage", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TUpdatePackage_Proxy EditUpdatePackage(string auth, TUpdatePackage_Proxy packageProxy) {
            object[] results = this.Invoke("EditUpdatePackage", new object[] {
                        auth,
                        packageProxy});
            return ((TUpdatePackage_Proxy)(results[0]));
        }
        
        public System.IAsyncResult BeginEditUpdatePackage(string auth, TUpdatePackage_Proxy packageProxy, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("EditUpdatePackage", new object[] {
                        auth,
                        packageProxy}, callback, asyncState);
        }
        
        public TUpdatePackage_Proxy EndEditUpdatePackage(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((TUpdatePackage_Proxy)(results[0]));
        }
        
        public void EditUpdatePackageAsync(string auth, TUpdatePackage_Proxy packageProxy) {
            this.EditUpdatePackageAsync(auth, packageProxy, null);
        }
        
        public void EditUpdatePackageAsync(string auth, TUpdatePackage_Proxy packageProxy, object userState) {
            if ((this.EditUpdatePackageOperationCompleted == null)) {
                this.EditUpdatePackageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEditUpdatePackageOperationCompleted);
            }
            this.InvokeAsync("EditUpdatePackage", new object[] {
                        auth,
                        packageProxy}, this.EditUpdatePackageOperationCompleted, userState);
        }
        
        private void OnEditUpdatePackageOperationCompleted(object arg) {
            if ((this.EditUpdatePackageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EditUpdatePackageCompleted(this, new EditUpdatePackageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/TestTeamsNotification", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void TestTeamsNotification() {
            this.Invoke("TestTeamsNotification", new object[0]);
        }
        
        public System.IAsyncResult BeginTestTeamsNotification(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("TestTeamsNotification", new object[0], callback, asyncState);
        }
        
        public void EndTestTeamsNotification(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void TestTeamsNotificationAsync() {
            this.TestTeamsNotificationAsync(null);
        }
        
        public void TestTeamsNotificationAsync(object userState) {
            if ((this.TestTeamsNotificationOperationCompleted == null)) {
                this.TestTeamsNotificationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTestTeamsNotificationOperationCompleted);
            }
            this.InvokeAsync("TestTeamsNotification", new object[0], this.TestTeamsNotificationOperationCompleted, userState);
        }
        
        private void OnTestTeamsNotificationOperationCompleted(object arg) {
            if ((this.TestTeamsNotificationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TestTeamsNotificationCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/EditUpdatePackage_ChunkPayload", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool EditUpdatePackage_ChunkPayload(string auth, TUpdatePackage_Proxy packageProxy, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] payloadChunk) {
            object[] results = this.Invoke("EditUpdatePackage_ChunkPayload", new object[] {
                        auth,
                        packageProxy,
                        payloadChunk});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginEditUpdatePackage_ChunkPayload(string auth, TUpdatePackage_Proxy packageProxy, byte[] payloadChunk, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("EditUpdatePackage_ChunkPayload", new object[] {
                        auth,
                        packageProxy,
                        payloadChunk}, callback, asyncState);
        }
        
        public bool EndEditUpdatePackage_ChunkPayload(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void EditUpdatePackage_ChunkPayloadAsync(string auth, TUpdatePackage_Proxy packageProxy, byte[] payloadChunk) {
            this.EditUpdatePackage_ChunkPayloadAsync(auth, packageProxy, payloadChunk, null);
        }
        
        public void EditUpdatePackage_ChunkPayloadAsync(string auth, TUpdatePackage_Proxy packageProxy, byte[] payloadChunk, object userState) {
            if ((this.EditUpdatePackage_ChunkPayloadOperationCompleted == null)) {
                this.EditUpdatePackage_ChunkPayloadOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEditUpdatePackage_ChunkPayloadOperationCompleted);
            }
            this.InvokeAsync("EditUpdatePackage_ChunkPayload", new object[] {
                        auth,
                        packageProxy,
                        payloadChunk}, this.EditUpdatePackage_ChunkPayloadOperationCompleted, userState);
        }
        
        private void OnEditUpdatePackage_ChunkPayloadOperationCompleted(object arg) {
            if ((this.EditUpdatePackage_ChunkPayloadCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EditUpdatePackage_ChunkPayloadCompleted(this, new EditUpdatePackage_ChunkPayloadCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/DeleteUpdatePackage", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DeleteUpdatePackage(string auth, TUpdatePackage_Proxy toDelete) {
            object[] results = this.Invoke("DeleteUpdatePackage", new object[] {
                        auth,
                        toDelete});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginDeleteUpdatePackage(string auth, TUpdatePackage_Proxy toDelete, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeleteUpdatePackage", new object[] {
                        auth,
                        toDelete}, callback, asyncState);
        }
        
        public bool EndDeleteUpdatePackage(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void DeleteUpdatePackageAsync(string auth, TUpdatePackage_Proxy toDelete) {
            this.DeleteUpdatePackageAsync(auth, toDelete, null);
        }
        
        public void DeleteUpdatePackageAsync(string auth, TUpdatePackage_Proxy toDelete, object userState) {
            if ((this.DeleteUpdatePackageOperationCompleted == null)) {
                this.DeleteUpdatePackageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteUpdatePackageOperationCompleted);
            }
            this.InvokeAsync("DeleteUpdatePackage", new object[] {
                        auth,
                        toDelete}, this.DeleteUpdatePackageOperationCompleted, userState);
        }
        
        private void OnDeleteUpdatePackageOperationCompleted(object arg) {
            if ((this.DeleteUpdatePackageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteUpdatePackageCompleted(this, new DeleteUpdatePackageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/GetUpdatePermissions", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SimpleProxyListWrapperOfTUpdatePermission_ProxyTUpdatePermission GetUpdatePermissions(string auth, string filterString) {
            object[] results = this.Invoke("GetUpdatePermissions", new object[] {
                        auth,
                        filterString});
            return ((SimpleProxyListWrapperOfTUpdatePermission_ProxyTUpdatePermission)(results[0]));
        }
        
        public System.IAsyncResult BeginGetUpdatePermissions(string auth, string filterString, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUpdatePermissions", new object[] {
                        auth,
                        filterString}, callback, asyncState);
        }
        
        public SimpleProxyListWrapperOfTUpdatePermission_ProxyTUpdatePermission EndGetUpdatePermissions(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SimpleProxyListWrapperOfTUpdatePermission_ProxyTUpdatePermission)(results[0]));
        }
        
        public void GetUpdatePermissionsAsync(string auth, string filterString) {
            this.GetUpdatePermissionsAsync(auth, filterString, null);
        }
        
        public void GetUpdatePermissionsAsync(string auth, string filterString, object userState) {
            if ((this.GetUpdatePermissionsOperationCompleted == null)) {
                this.GetUpdatePermissionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUpdatePermissionsOperationCompleted);
            }
            this.InvokeAsync("GetUpdatePermissions", new object[] {
                        auth,
                        filterString}, this.GetUpdatePermissionsOperationCompleted, userState);
        }
        
        private void OnGetUpdatePermissionsOperationCompleted(object arg) {
            if ((this.GetUpdatePermissionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUpdatePermissionsCompleted(this, new GetUpdatePermissionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/EditUpdatePermission", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TUpdatePermission_Proxy EditUpdatePermission(string auth, TUpdatePermission_Proxy packageProxy) {
            object[] results = this.Invoke("EditUpdatePermission", new object[] {
                        auth,
                        packageProxy});
            return ((TUpdatePermission_Proxy)(results[0]));
        }
        
        public System.IAsyncResult BeginEditUpdatePermission(string auth, TUpdatePermission_Proxy packageProxy, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("EditUpdatePermission", new object[] {
                        auth,
                        packageProxy}, callback, asyncState);
        }
        
        public TUpdatePermission_Proxy EndEditUpdatePermission(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((TUpdatePermission_Proxy)(results[0]));
        }
        
        public void EditUpdatePermissionAsync(string auth, TUpdatePermission_Proxy packageProxy) {
            this.EditUpdatePermissionAsync(auth, packageProxy, null);
        }
        
        public void EditUpdatePermissionAsync(string auth, TUpdatePermission_Proxy packageProxy, object userState) {
            if ((this.EditUpdatePermissionOperationCompleted == null)) {
                this.EditUpdatePermissionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEditUpdatePermissionOperationCompleted);
            }
            this.InvokeAsync("EditUpdatePermission", new object[] {
                        auth,
                        packageProxy}, this.EditUpdatePermissionOperationCompleted, userState);
        }
        
        private void OnEditUpdatePermissionOperationCompleted(object arg) {
            if ((this.EditUpdatePermissionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EditUpdatePermissionCompleted(this, new EditUpdatePermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/DeleteUpdatePermission", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DeleteUpdatePermission(string auth, TUpdatePermission_Proxy toDelete) {
            object[] results = this.Invoke("DeleteUpdatePermission", new object[] {
                        auth,
                        toDelete});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginDeleteUpdatePermission(string auth, TUpdatePermission_Proxy toDelete, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeleteUpdatePermission", new object[] {
                        auth,
                        toDelete}, callback, asyncState);
        }
        
        public bool EndDeleteUpdatePermission(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void DeleteUpdatePermissionAsync(string auth, TUpdatePermission_Proxy toDelete) {
            this.DeleteUpdatePermissionAsync(auth, toDelete, null);
        }
        
        public void DeleteUpdatePermissionAsync(string auth, TUpdatePermission_Proxy toDelete, object userState) {
            if ((this.DeleteUpdatePermissionOperationCompleted == null)) {
                this.DeleteUpdatePermissionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteUpdatePermissionOperationCompleted);
            }
            this.InvokeAsync("DeleteUpdatePermission", new object[] {
                        auth,
                        toDelete}, this.DeleteUpdatePermissionOperationCompleted, userState);
        }
        
        private void OnDeleteUpdatePermissionOperationCompleted(object arg) {
            if ((this.DeleteUpdatePermissionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteUpdatePermissionCompleted(this, new DeleteUpdatePermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/GetUpdateUrl", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetUpdateUrl(string auth, string customerName, string customerLc, System.Guid packageGuid) {
            object[] results = this.Invoke("GetUpdateUrl", new object[] {
                        auth,
                        customerName,
                        customerLc,
                        packageGuid});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetUpdateUrl(string auth, string customerName, string customerLc, System.Guid packageGuid, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUpdateUrl", new object[] {
                        auth,
                        customerName,
                        customerLc,
                        packageGuid}, callback, asyncState);
        }
        
        public string EndGetUpdateUrl(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetUpdateUrlAsync(string auth, string customerName, string customerLc, System.Guid packageGuid) {
            this.GetUpdateUrlAsync(auth, customerName, customerLc, packageGuid, null);
        }
        
        public void GetUpdateUrlAsync(string auth, string customerName, string customerLc, System.Guid packageGuid, object userState) {
            if ((this.GetUpdateUrlOperationCompleted == null)) {
                this.GetUpdateUrlOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUpdateUrlOperationCompleted);
            }
            this.InvokeAsync("GetUpdateUrl", new object[] {
                        auth,
                        customerName,
                        customerLc,
                        packageGuid}, this.GetUpdateUrlOperationCompleted, userState);
        }
        
        private void OnGetUpdateUrlOperationCompleted(object arg) {
            if ((this.GetUpdateUrlCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUpdateUrlCompleted(this, new GetUpdateUrlCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update-service.example/SearchCompanies", RequestNamespace="http://update-service.example/", ResponseNamespace="http://update-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public IdNamePair[] SearchCompanies(string auth, string searchText) {
            object[] results = this.Invoke("SearchCompanies", new object[] {
                        auth,
                        searchText});
            return ((IdNamePair[])(results[0]));
        }
        
        public System.IAsyncResult BeginSearchCompanies(string auth, string searchText, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SearchCompanies", new object[] {
                        auth,
                        searchText}, callback, asyncState);
        }
        
        public IdNamePair[] EndSearchCompanies(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((IdNamePair[])(results[0]));
        }
        
        public void SearchCompaniesAsync(string auth, string searchText) {
            this.SearchCompaniesAsync(auth, searchText, null);
        }
        
        public void SearchCompaniesAsync(string auth, string searchText, object userState) {
            if ((this.SearchCompaniesOperationCompleted == null)) {
                this.SearchCompaniesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSearchCompaniesOperationCompleted);
            }
            this.InvokeAsync("SearchCompanies", new object[] {
                        auth,
                        searchText}, this.SearchCompaniesOperationCompleted, userState);
        }
        
        private void OnSearchCompaniesOperationCompleted(object arg) {
            if ((this.SearchCompaniesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SearchCompaniesCompleted(this, new SearchCompaniesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        new public void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
}
