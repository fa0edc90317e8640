namespace Garrora.Soap.Audit {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="AuditSoap", Namespace="http://telemetry.example/")]
    public class Audit : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback DevWorkOperationCompleted;
        
        private System.Threading.SendOrPostCallback PauseOperationCompleted;
        
        private System.Threading.SendOrPostCallback AddMetricOperationCompleted;
        
        private System.Threading.SendOrPostCallback AddMetric2OperationCompleted;
        
        private System.Threading.SendOrPostCallback AddMetric3OperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoteAuditOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoteAuditCatOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoteAuditCatDetailsOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoteAuditCatDetails2OperationCompleted;

        private System.Threading.SendOrPostCallback RemoteAuditCatDetails3OperationCompleted;

        private System.Threading.SendOrPostCallback RemoteAuditCatDetails4OperationCompleted;

        private System.Threading.SendOrPostCallback RemoteAuditCatDetails5OperationCompleted;

        public Audit() {
            this.Url = "http://telemetry.example/service/audit.asmx";
        }

        public event DevWorkCompletedEventHandler DevWorkCompleted;

        public event PauseCompletedEventHandler PauseCompleted;

        public event AddMetricCompletedEventHandler AddMetricCompleted;

        public event AddMetric2CompletedEventHandler AddMetric2Completed;

        public event AddMetric3CompletedEventHandler AddMetric3Completed;

        public event RemoteAuditCompletedEventHandler RemoteAuditCompleted;

        public event RemoteAuditCatCompletedEventHandler RemoteAuditCatCompleted;

        public event RemoteAuditCatDetailsCompletedEventHandler RemoteAuditCatDetailsCompleted;
        
        public event RemoteAuditCatDetails2CompletedEventHandler RemoteAuditCatDetails2Completed;

        public event RemoteAuditCatDetails3CompletedEventHandler RemoteAuditCatDetails3Completed;

        public event RemoteAuditCatDetails4CompletedEventHandler RemoteAuditCatDetails4Completed;

        public event RemoteAuditCatDetails5CompletedEventHandler RemoteAuditCatDetails5Completed;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://telemetry.example/DevWork", RequestNamespace="http://telemetry.example/", ResponseNamespace="http://telemetry.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DevWork(string key) {
            this.Invoke("DevWork", new object[] {
                        key});
        }
        
        public System.IAsyncResult BeginDevWork(string key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DevWork", new object[] {
                        key}, callback, asyncState);
        }
        
        public void EndDevWork(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void DevWorkAsync(string key) {
            this.DevWorkAsync(key, null);
        }
        
        public void DevWorkAsync(string key, object userState) {
            if ((this.DevWorkOperationCompleted == null)) {
                this.DevWorkOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDevWorkOperationCompleted);
            }
            this.InvokeAsync("DevWork", new object[] {
                        key}, this.DevWorkOperationCompleted, userState);
        }
        
        private void OnDevWorkOperationCompleted(object arg) {
            if ((this.DevWorkCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DevWorkCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://telemetry.example/Pause", RequestNamespace="http://telemetry.example/", ResponseNamespace="http://telemetry.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Pause(string key, int mins) {
            object[] results = this.Invoke("Pause", new object[] {
                        key,
                        mins});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginPause(string key, int mins, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Pause", new object[] {
                        key,
                        mins}, callback, asyncState);
        }
        
        public string EndPause(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void PauseAsync(string key, int mins) {
            this.PauseAsync(key, mins, null);
        }
        
        public void PauseAsync(string key, int mins, object userState) {
            if ((this.PauseOperationCompleted == null)) {
                this.PauseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPauseOperationCompleted);
            }
            this.InvokeAsync("Pause", new object[] {
                        key,
                        mins}, this.PauseOperationCompleted, userState);
        }
        
        private void OnPauseOperationCompleted(object arg) {
            if ((this.PauseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PauseCompleted(this, new PauseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://telemetry.example/AddMetric", RequestNamespace="http://telemetry.example/", ResponseNamespace="http://telemetry.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string AddMetric(string key, string description) {
            object[] results = this.Invoke("AddMetric", new object[] {
                        key,
                        description});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginAddMetric(string key, string description, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AddMetric", new object[] {
                        key,
                        description}, callback, asyncState);
        }
        
        public string EndAddMetric(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void AddMetricAsync(string key, string description) {
            this.AddMetricAsync(key, description, null);
        }
        
        public void AddMetricAsync(string key, string description, object userState) {
            if ((this.AddMetricOperationCompleted == null)) {
                this.AddMetricOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddMetricOperationCompleted);
            }
            this.InvokeAsync("AddMetric", new object[] {
                        key,
                        description}, this.AddMetricOperationCompleted, userState);
        }
        
        private void OnAddMetricOperationCompleted(object arg) {
            if ((this.AddMetricCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AddMetricCompleted(this, new AddMetricCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://telemetry.example/AddMetric2", RequestNamespace="http://telemetry.example/", ResponseNamespace="http://telemetry.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string AddMetric2(string key, string description, string company, string version, string buildInfo, bool isDebug) {
            object[] results = this.Invoke("AddMetric2", new object[] {
                        key,
                        description,
                        company,
                        version,
                        buildInfo,
                        isDebug});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginAddMetric2(string key, string description, string company, string version, string buildInfo, bool isDebug, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AddMetric2", new object[] {
                        key,
                        description,
                        company,
                        version,
                        buildInfo,
                        isDebug}, callback, asyncState);
        }
        
        public string EndAddMetric2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void AddMetric2Async(string key, string description, string company, string version, string buildInfo, bool isDebug) {
            this.AddMetric2Async(key, description, company, version, buildInfo, isDebug, null);
        }
        
        public void AddMetric2Async(string key, string description, string company, string version, string buildInfo, bool isDebug, object userState) {
            if ((this.AddMetric2OperationCompleted == null)) {
                this.AddMetric2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddMetric2OperationCompleted);
            }
            this.InvokeAsync("AddMetric2", new object[] {
                        key,
                        description,
                        company,
                        version,
                        buildInfo,
                        isDebug}, this.AddMetric2OperationCompleted, userState);
        }
        
        private void OnAddMetric2OperationCompleted(object arg) {
            if ((this.AddMetric2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AddMetric2Completed(this, new AddMetric2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://telemetry.example/AddMetric3", RequestNamespace="http://telemetry.example/", ResponseNamespace="http://telemetry.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string AddMetric3(string key, string description, string company, string machineName, string windowsUser, string version, string buildInfo, bool isDebug) {
            object[] results = this.Invoke("AddMetric3", new object[] {
                        key,
                        description,
                        company,
                        machineName,
                        windowsUser,
                        version,
                        buildInfo,
                        isDebug});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginAddMetric3(string key, string description, string company, string machineName, string windowsUser, string version, string buildInfo, bool isDebug, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AddMetric3", new object[] {
                        key,
                        description,
                        company,
                        machineName,
                        windowsUser,
                        version,
                        buildInfo,
                        isDebug}, callback, asyncState);
        }
        
        public string EndAddMetric3(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void AddMetric3Async(string key, string description, string company, string machineName, string windowsUser, string version, string buildInfo, bool isDebug) {
            this.AddMetric3Async(key, description, company, machineName, windowsUser, version, buildInfo, isDebug, null);
        }
        
        public void AddMetric3Async(string key, string description, string company, string machineName, string windowsUser, string version, string buildInfo, bool isDebug, object userState) {
            if ((this.AddMetric3OperationCompleted == null)) {
                this.AddMetric3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddMetric3OperationCompleted);
            }
            this.InvokeAsync("AddMetric3", new object[] {
                        key,
                        description,
                        company,
                        machineName,
                        windowsUser,
                        version,
                        buildInfo,
                        isDebug}, this.AddMetric3OperationCompleted, userState);
        }
        
        private void OnAddMetric3OperationCompleted(object arg) {
            if ((this.AddMetric3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AddMetric3Completed(this, new AddMetric3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://telemetry.example/RemoteAudit", RequestNamespace="http://telemetry.example/", ResponseNamespace="http://telemetry.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RemoteAudit(string key, string message, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion) {
            object[] results = this.Invoke("RemoteAudit", new object[] {
                        key,
                        message,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginRemoteAudit(string key, string message, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RemoteAudit", new object[] {
                        key,
                        message,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion}, callback, asyncState);
        }
        
        public string EndRemoteAudit(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void RemoteAuditAsync(string key, string message, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion) {
            this.RemoteAuditAsync(key, message, company, databaseType, productCode, machineName, OS, IP, application, applicationVersion, coreVersion, null);
        }
        
        public void RemoteAuditAsync(string key, string message, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion, object userState) {
            if ((this.RemoteAuditOperationCompleted == null)) {
                this.RemoteAuditOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRemoteAuditOperationCompleted);
            }
            this.InvokeAsync("RemoteAudit", new object[] {
                        key,
                        message,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion}, this.RemoteAuditOperationCompleted, userState);
        }
        
        private void OnRemoteAuditOperationCompleted(object arg) {
            if ((this.RemoteAuditCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RemoteAuditCompleted(this, new RemoteAuditCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://telemetry.example/RemoteAuditCat", RequestNamespace="http://telemetry.example/", ResponseNamespace="http://telemetry.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RemoteAuditCat(string key, string message, string category, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion) {
            object[] results = this.Invoke("RemoteAuditCat", new object[] {
                        key,
                        message,
                        category,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginRemoteAuditCat(string key, string message, string category, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RemoteAuditCat", new object[] {
                        key,
                        message,
                        category,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion}, callback, asyncState);
        }
        
        public string EndRemoteAuditCat(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void RemoteAuditCatAsync(string key, string message, string category, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion) {
            this.RemoteAuditCatAsync(key, message, category, company, databaseType, productCode, machineName, OS, IP, application, applicationVersion, coreVersion, null);
        }
        
        public void RemoteAuditCatAsync(string key, string message, string category, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion, object userState) {
            if ((this.RemoteAuditCatOperationCompleted == null)) {
                this.RemoteAuditCatOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRemoteAuditCatOperationCompleted);
            }
            this.InvokeAsync("RemoteAuditCat", new object[] {
                        key,
                        message,
                        category,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion}, this.RemoteAuditCatOperationCompleted, userState);
        }
        
        private void OnRemoteAuditCatOperationCompleted(object arg) {
            if ((this.RemoteAuditCatCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RemoteAuditCatCompleted(this, new RemoteAuditCatCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://telemetry.example/RemoteAuditCatDetails", RequestNamespace="http://telemetry.example/", ResponseNamespace="http://telemetry.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RemoteAuditCatDetails(string key, string message, string data1, string data2, string data3, string data4, string data5, string category, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion) {
            object[] results = this.Invoke("RemoteAuditCatDetails", new object[] {
                        key,
                        message,
                        data1,
                        data2,
                        data3,
                        data4,
                        data5,
                        category,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginRemoteAuditCatDetails(string key, string message, string data1, string data2, string data3, string data4, string data5, string category, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RemoteAuditCatDetails", new object[] {
                        key,
                        message,
                        data1,
                        data2,
                        data3,
                        data4,
                        data5,
                        category,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion}, callback, asyncState);
        }
        
        public string EndRemoteAuditCatDetails(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void RemoteAuditCatDetailsAsync(string key, string message, string data1, string data2, string data3, string data4, string data5, string category, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion) {
            this.RemoteAuditCatDetailsAsync(key, message, data1, data2, data3, data4, data5, category, company, databaseType, productCode, machineName, OS, IP, application, applicationVersion, coreVersion, null);
        }
        
        public void RemoteAuditCatDetailsAsync(string key, string message, string data1, string data2, string data3, string data4, string data5, string category, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion, object userState) {
            if ((this.RemoteAuditCatDetailsOperationCompleted == null)) {
                this.RemoteAuditCatDetailsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRemoteAuditCatDetailsOperationCompleted);
            }
            this.InvokeAsync("RemoteAuditCatDetails", new object[] {
                        key,
                        message,
                        data1,
                        data2,
                        data3,
                        data4,
                        data5,
                        category,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion}, this.RemoteAuditCatDetailsOperationCompleted, userState);
        }
        
        private void OnRemoteAuditCatDetailsOperationCompleted(object arg) {
            if ((this.RemoteAuditCatDetailsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RemoteAuditCatDetailsCompleted(this, new RemoteAuditCatDetailsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://telemetry.example/RemoteAuditCatDetails2", RequestNamespace="http://telemetry.example/", ResponseNamespace="http://telemetry.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RemoteAuditCatDetails2(string key, string message, string data1, string data2, string data3, string data4, string data5, int bitness, int openWindows, string category, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion) {
            object[] results = this.Invoke("RemoteAuditCatDetails2", new object[] {
                        key,
                        message,
                        data1,
                        data2,
                        data3,
                        data4,
                        data5,
                        bitness,
                        openWindows,
                        category,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginRemoteAuditCatDetails2(string key, string message, string data1, string data2, string data3, string data4, string data5, int bitness, int openWindows, string category, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RemoteAuditCatDetails2", new object[] {
                        key,
                        message,
                        data1,
                        data2,
                        data3,
                        data4,
                        data5,
                        bitness,
                        openWindows,
                        category,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion}, callback, asyncState);
        }
        
        public string EndRemoteAuditCatDetails2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void RemoteAuditCatDetails2Async(string key, string message, string data1, string data2, string data3, string data4, string data5, int bitness, int openWindows, string category, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion) {
            this.RemoteAuditCatDetails2Async(key, message, data1, data2, data3, data4, data5, bitness, openWindows, category, company, databaseType, productCode, machineName, OS, IP, application, applicationVersion, coreVersion, null);
        }
        
        public void RemoteAuditCatDetails2Async(string key, string message, string data1, string data2, string data3, string data4, string data5, int bitness, int openWindows, string category, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion, object userState) {
            if ((this.RemoteAuditCatDetails2OperationCompleted == null)) {
                this.RemoteAuditCatDetails2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnRemoteAuditCatDetails2OperationCompleted);
            }
            this.InvokeAsync("RemoteAuditCatDetails2", new object[] {
                        key,
                        message,
                        data1,
                        data2,
                        data3,
                        data4,
                        data5,
                        bitness,
                        openWindows,
                        category,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion}, this.RemoteAuditCatDetails2OperationCompleted, userState);
        }
        
        private void OnRemoteAuditCatDetails2OperationCompleted(object arg) {
            if ((this.RemoteAuditCatDetails2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RemoteAuditCatDetails2Completed(this, new RemoteAuditCatDetails2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://telemetry.example/RemoteAuditCatDetails3", RequestNamespace="http://telemetry.example/", ResponseNamespace="http://telemetry.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RemoteAuditCatDetails3(string key, string message, string data1, string data2, string data3, string data4, string data5, int bitness, int openWindows, string sessionID, string category, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion) {
            object[] results = this.Invoke("RemoteAuditCatDetails3", new object[] {
                        key,
                        message,
                        data1,
                        data2,
                        data3,
                        data4,
                        data5,
                        bitness,
                        openWindows,
                        sessionID,
                        category,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginRemoteAuditCatDetails3(string key, string message, string data1, string data2, string data3, string data4, string data5, int bitness, int openWindows, string sessionID, string category, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RemoteAuditCatDetails3", new object[] {
                        key,
                        message,
                        data1,
                        data2,
                        data3,
                        data4,
                        data5,
                        bitness,
                        openWindows,
                        sessionID,
                        category,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion}, callback, asyncState);
        }
        
        public string EndRemoteAuditCatDetails3(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void RemoteAuditCatDetails3Async(string key, string message, string data1, string data2, string data3, string data4, string data5, int bitness, int openWindows, string sessionID, string category, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion) {
            this.RemoteAuditCatDetails3Async(key, message, data1, data2, data3, data4, data5, bitness, openWindows, sessionID, category, company, databaseType, productCode, machineName, OS, IP, application, applicationVersion, coreVersion, null);
        }
        
        public void RemoteAuditCatDetails3Async(string key, string message, string data1, string data2, string data3, string data4, string data5, int bitness, int openWindows, string sessionID, string category, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion, object userState) {
            if ((this.RemoteAuditCatDetails3OperationCompleted == null)) {
                this.RemoteAuditCatDetails3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnRemoteAuditCatDetails3OperationCompleted);
            }
            this.InvokeAsync("RemoteAuditCatDetails3", new object[] {
                        key,
                        message,
                        data1,
                        data2,
                        data3,
                        data4,
                        data5,
                        bitness,
                        openWindows,
                        sessionID,
                        category,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion}, this.RemoteAuditCatDetails3OperationCompleted, userState);
        }
        
        private void OnRemoteAuditCatDetails3OperationCompleted(object arg) {
            if ((this.RemoteAuditCatDetails3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RemoteAuditCatDetails3Completed(this, new RemoteAuditCatDetails3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://telemetry.example/RemoteAuditCatDetails4", RequestNamespace="http://telemetry.example/", ResponseNamespace="http://telemetry.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RemoteAuditCatDetails4(string key, string message, string data1, string data2, string data3, string data4, string data5, int bitness, int openWindows, string sessionID, string category, string dotNetVersion, string SQLVersion, bool postman, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion) {
            object[] results = this.Invoke("RemoteAuditCatDetails4", new object[] {
                        key,
                        message,
                        data1,
                        data2,
                        data3,
                        data4,
                        data5,
                        bitness,
                        openWindows,
                        sessionID,
                        category,
                        dotNetVersion,
                        SQLVersion,
                        postman,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginRemoteAuditCatDetails4(string key, string message, string data1, string data2, string data3, string data4, string data5, int bitness, int openWindows, string sessionID, string category, string dotNetVersion, string SQLVersion, bool postman, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RemoteAuditCatDetails4", new object[] {
                        key,
                        message,
                        data1,
                        data2,
                        data3,
                        data4,
                        data5,
                        bitness,
                        openWindows,
                        sessionID,
                        category,
                        dotNetVersion,
                        SQLVersion,
                        postman,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion}, callback, asyncState);
        }
        
        public string EndRemoteAuditCatDetails4(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void RemoteAuditCatDetails4Async(string key, string message, string data1, string data2, string data3, string data4, string data5, int bitness, int openWindows, string sessionID, string category, string dotNetVersion, string SQLVersion, bool postman, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion) {
            this.RemoteAuditCatDetails4Async(key, message, data1, data2, data3, data4, data5, bitness, openWindows, sessionID, category, dotNetVersion, SQLVersion, postman, company, databaseType, productCode, machineName, OS, IP, application, applicationVersion, coreVersion, null);
        }
        
        public void RemoteAuditCatDetails4Async(string key, string message, string data1, string data2, string data3, string data4, string data5, int bitness, int openWindows, string sessionID, string category, string dotNetVersion, string SQLVersion, bool postman, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion, object userState) {
            if ((this.RemoteAuditCatDetails4OperationCompleted == null)) {
                this.RemoteAuditCatDetails4OperationCompleted = new System.Threading.SendOrPostCallback(this.OnRemoteAuditCatDetails4OperationCompleted);
            }
            this.InvokeAsync("RemoteAuditCatDetails4", new object[] {
                        key,
                        message,
                        data1,
                        data2,
                        data3,
                        data4,
                        data5,
                        bitness,
                        openWindows,
                        sessionID,
                        category,
                        dotNetVersion,
                        SQLVersion,
                        postman,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion}, this.RemoteAuditCatDetails4OperationCompleted, userState);
        }
        
        private void OnRemoteAuditCatDetails4OperationCompleted(object arg) {
            if ((this.RemoteAuditCatDetails4Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RemoteAuditCatDetails4Completed(this, new RemoteAuditCatDetails4CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://telemetry.example/RemoteAuditCatDetails5", RequestNamespace="http://telemetry.example/", ResponseNamespace="http://telemetry.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RemoteAuditCatDetails5(string key, string message, string data1, string data2, string data3, string data4, string data5, string WindowsUser, string GarroraUser, int bitness, int openWindows, string sessionID, string category, string dotNetVersion, string SQLVersion, bool postman, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion) {
            object[] results = this.Invoke("RemoteAuditCatDetails5", new object[] {
                        key,
                        message,
                        data1,
                        data2,
                        data3,
                        data4,
                        data5,
                        WindowsUser,
                        GarroraUser,
                        bitness,
                        openWindows,
                        sessionID,
                        category,
                        dotNetVersion,
                        SQLVersion,
                        postman,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginRemoteAuditCatDetails5(string key, string message, string data1, string data2, string data3, string data4, string data5, string WindowsUser, string GarroraUser, int bitness, int openWindows, string sessionID, string category, string dotNetVersion, string SQLVersion, bool postman, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RemoteAuditCatDetails5", new object[] {
                        key,
                        message,
                        data1,
                        data2,
                        data3,
                        data4,
                        data5,
                        WindowsUser,
                        GarroraUser,
                        bitness,
                        openWindows,
                        sessionID,
                        category,
                        dotNetVersion,
                        SQLVersion,
                        postman,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion}, callback, asyncState);
        }
        
        public string EndRemoteAuditCatDetails5(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void RemoteAuditCatDetails5Async(string key, string message, string data1, string data2, string data3, string data4, string data5, string WindowsUser, string GarroraUser, int bitness, int openWindows, string sessionID, string category, string dotNetVersion, string SQLVersion, bool postman, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion) {
            this.RemoteAuditCatDetails5Async(key, message, data1, data2, data3, data4, data5, WindowsUser, GarroraUser, bitness, openWindows, sessionID, category, dotNetVersion, SQLVersion, postman, company, databaseType, productCode, machineName, OS, IP, application, applicationVersion, coreVersion, null);
        }
        
        public void RemoteAuditCatDetails5Async(string key, string message, string data1, string data2, string data3, string data4, string data5, string WindowsUser, string GarroraUser, int bitness, int openWindows, string sessionID, string category, string dotNetVersion, string SQLVersion, bool postman, string company, string databaseType, string productCode, string machineName, string OS, string IP, string application, string applicationVersion, string coreVersion, object userState) {
            if ((this.RemoteAuditCatDetails5OperationCompleted == null)) {
                this.RemoteAuditCatDetails5OperationCompleted = new System.Threading.SendOrPostCallback(this.OnRemoteAuditCatDetails5OperationCompleted);
            }
            this.InvokeAsync("RemoteAuditCatDetails5", new object[] {
                        key,
                        message,
                        data1,
                        data2,
                        data3,
                        data4,
                        data5,
                        WindowsUser,
                        GarroraUser,
                        bitness,
                        openWindows,
                        sessionID,
                        category,
                        dotNetVersion,
                        SQLVersion,
                        postman,
                        company,
                        databaseType,
                        productCode,
                        machineName,
                        OS,
                        IP,
                        application,
                        applicationVersion,
                        coreVersion}, this.RemoteAuditCatDetails5OperationCompleted, userState);
        }
        
        private void OnRemoteAuditCatDetails5OperationCompleted(object arg) {
            if ((this.RemoteAuditCatDetails5Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RemoteAuditCatDetails5Completed(this, new RemoteAuditCatDetails5CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        new public void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
}
