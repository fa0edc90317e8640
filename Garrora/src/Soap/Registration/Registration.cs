namespace Garrora.Soap.Registration {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RegistrationSoap", Namespace="http://registration-service.example/")]
    public class Registration : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback DemoKeyRequestedOperationCompleted;
        
        private System.Threading.SendOrPostCallback DemoKeyRequested2OperationCompleted;
        
        private System.Threading.SendOrPostCallback DemoKeyRequested3OperationCompleted;
        
        private System.Threading.SendOrPostCallback DemoKeyActivatedOperationCompleted;
        
        private System.Threading.SendOrPostCallback KeyActivatedOperationCompleted;
        
        private System.Threading.SendOrPostCallback KeyActivated2OperationCompleted;
        
        private System.Threading.SendOrPostCallback PaidForOperationCompleted;
        
        private System.Threading.SendOrPostCallback IsActivatedOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetSupersededCodeOperationCompleted;
        
        private System.Threading.SendOrPostCallback ActivateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRemoteActivationCodeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetGarroraJobsActivationCodeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAnyRemote2016CodeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAnyRemote2016CodeV2OperationCompleted;
        
        private System.Threading.SendOrPostCallback TestOperationCompleted;
        
        private System.Threading.SendOrPostCallback CheckRemote2016LicenceCodeOperationCompleted;
        
        public Registration() {
            this.Url = "http://registration-service.example/service/registration.asmx";
        }
        
        public event DemoKeyRequestedCompletedEventHandler DemoKeyRequestedCompleted;
        
        public event DemoKeyRequested2CompletedEventHandler DemoKeyRequested2Completed;
        
        public event DemoKeyRequested3CompletedEventHandler DemoKeyRequested3Completed;
        
        public event DemoKeyActivatedCompletedEventHandler DemoKeyActivatedCompleted;
        
        public event KeyActivatedCompletedEventHandler KeyActivatedCompleted;
        
        public event KeyActivated2CompletedEventHandler KeyActivated2Completed;
        
        public event PaidForCompletedEventHandler PaidForCompleted;
        
        public event IsActivatedCompletedEventHandler IsActivatedCompleted;
        
        public event GetSupersededCodeCompletedEventHandler GetSupersededCodeCompleted;
        
        public event ActivateCompletedEventHandler ActivateCompleted;
        
        public event GetRemoteActivationCodeCompletedEventHandler GetRemoteActivationCodeCompleted;
        
        public event GetGarroraJobsActivationCodeCompletedEventHandler GetGarroraJobsActivationCodeCompleted;
        
        public event GetAnyRemote2016CodeCompletedEventHandler GetAnyRemote2016CodeCompleted;
        
        public event GetAnyRemote2016CodeV2CompletedEventHandler GetAnyRemote2016CodeV2Completed;
        
        public event TestCompletedEventHandler TestCompleted;
        
        public event CheckRemote2016LicenceCodeCompletedEventHandler CheckRemote2016LicenceCodeCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration-service.example/DemoKeyRequested", RequestNamespace="http://registration-service.example/", ResponseNamespace="http://registration-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DemoKeyRequested(string auth, string clientIP, string clientMachineName, string companyName, string contact, string telephone, string email, eMajorFlavour major, eMinorFlavour minor, string applicationVersion, string coreVersion, bool secondDemo) {
            object[] results = this.Invoke("DemoKeyRequested", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        contact,
                        telephone,
                        email,
                        major,
                        minor,
                        applicationVersion,
                        coreVersion,
                        secondDemo});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginDemoKeyRequested(string auth, string clientIP, string clientMachineName, string companyName, string contact, string telephone, string email, eMajorFlavour major, eMinorFlavour minor, string applicationVersion, string coreVersion, bool secondDemo, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DemoKeyRequested", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        contact,
                        telephone,
                        email,
                        major,
                        minor,
                        applicationVersion,
                        coreVersion,
                        secondDemo}, callback, asyncState);
        }
        
        public bool EndDemoKeyRequested(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void DemoKeyRequestedAsync(string auth, string clientIP, string clientMachineName, string companyName, string contact, string telephone, string email, eMajorFlavour major, eMinorFlavour minor, string applicationVersion, string coreVersion, bool secondDemo) {
            this.DemoKeyRequestedAsync(auth, clientIP, clientMachineName, companyName, contact, telephone, email, major, minor, applicationVersion, coreVersion, secondDemo, null);
        }
        
        public void DemoKeyRequestedAsync(string auth, string clientIP, string clientMachineName, string companyName, string contact, string telephone, string email, eMajorFlavour major, eMinorFlavour minor, string applicationVersion, string coreVersion, bool secondDemo, object userState) {
            if ((this.DemoKeyRequestedOperationCompleted == null)) {
                this.DemoKeyRequestedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDemoKeyRequestedOperationCompleted);
            }
            this.InvokeAsync("DemoKeyRequested", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        contact,
                        telephone,
                        email,
                        major,
                        minor,
                        applicationVersion,
                        coreVersion,
                        secondDemo}, this.DemoKeyRequestedOperationCompleted, userState);
        }
        
        private void OnDemoKeyRequestedOperationCompleted(object arg) {
            if ((this.DemoKeyRequestedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DemoKeyRequestedCompleted(this, new DemoKeyRequestedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration-service.example/DemoKeyRequested2", RequestNamespace="http://registration-service.example/", ResponseNamespace="http://registration-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DemoKeyRequested2(string auth, string clientIP, string clientMachineName, string companyName, string contact, string telephone, string email, string batch, eMajorFlavour major, eMinorFlavour minor, string applicationVersion, string coreVersion, bool secondDemo) {
            object[] results = this.Invoke("DemoKeyRequested2", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        contact,
                        telephone,
                        email,
                        batch,
                        major,
                        minor,
                        applicationVersion,
                        coreVersion,
                        secondDemo});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginDemoKeyRequested2(string auth, string clientIP, string clientMachineName, string companyName, string contact, string telephone, string email, string batch, eMajorFlavour major, eMinorFlavour minor, string applicationVersion, string coreVersion, bool secondDemo, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DemoKeyRequested2", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        contact,
                        telephone,
                        email,
                        batch,
                        major,
                        minor,
                        applicationVersion,
                        coreVersion,
                        secondDemo}, callback, asyncState);
        }
        
        public bool EndDemoKeyRequested2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void DemoKeyRequested2Async(string auth, string clientIP, string clientMachineName, string companyName, string contact, string telephone, string email, string batch, eMajorFlavour major, eMinorFlavour minor, string applicationVersion, string coreVersion, bool secondDemo) {
            this.DemoKeyRequested2Async(auth, clientIP, clientMachineName, companyName, contact, telephone, email, batch, major, minor, applicationVersion, coreVersion, secondDemo, null);
        }
        
        public void DemoKeyRequested2Async(string auth, string clientIP, string clientMachineName, string companyName, string contact, string telephone, string email, string batch, eMajorFlavour major, eMinorFlavour minor, string applicationVersion, string coreVersion, bool secondDemo, object userState) {
            if ((this.DemoKeyRequested2OperationCompleted == null)) {
                this.DemoKeyRequested2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnDemoKeyRequested2OperationCompleted);
            }
            this.InvokeAsync("DemoKeyRequested2", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        contact,
                        telephone,
                        email,
                        batch,
                        major,
                        minor,
                        applicationVersion,
                        coreVersion,
                        secondDemo}, this.DemoKeyRequested2OperationCompleted, userState);
        }
        
        private void OnDemoKeyRequested2OperationCompleted(object arg) {
            if ((this.DemoKeyRequested2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DemoKeyRequested2Completed(this, new DemoKeyRequested2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration-service.example/DemoKeyRequested3", RequestNamespace="http://registration-service.example/", ResponseNamespace="http://registration-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DemoKeyRequested3(string auth, string clientIP, string clientMachineName, string companyName, string contact, string telephone, string email, string batch, int daysRemaining, eMajorFlavour major, eMinorFlavour minor, string applicationVersion, string coreVersion, bool secondDemo) {
            object[] results = this.Invoke("DemoKeyRequested3", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        contact,
                        telephone,
                        email,
                        batch,
                        daysRemaining,
                        major,
                        minor,
                        applicationVersion,
                        coreVersion,
                        secondDemo});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginDemoKeyRequested3(string auth, string clientIP, string clientMachineName, string companyName, string contact, string telephone, string email, string batch, int daysRemaining, eMajorFlavour major, eMinorFlavour minor, string applicationVersion, string coreVersion, bool secondDemo, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DemoKeyRequested3", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        contact,
                        telephone,
                        email,
                        batch,
                        daysRemaining,
                        major,
                        minor,
                        applicationVersion,
                        coreVersion,
                        secondDemo}, callback, asyncState);
        }
        
        public bool EndDemoKeyRequested3(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void DemoKeyRequested3Async(string auth, string clientIP, string clientMachineName, string companyName, string contact, string telephone, string email, string batch, int daysRemaining, eMajorFlavour major, eMinorFlavour minor, string applicationVersion, string coreVersion, bool secondDemo) {
            this.DemoKeyRequested3Async(auth, clientIP, clientMachineName, companyName, contact, telephone, email, batch, daysRemaining, major, minor, applicationVersion, coreVersion, secondDemo, null);
        }
        
        public void DemoKeyRequested3Async(string auth, string clientIP, string clientMachineName, string companyName, string contact, string telephone, string email, string batch, int daysRemaining, eMajorFlavour major, eMinorFlavour minor, string applicationVersion, string coreVersion, bool secondDemo, object userState) {
            if ((this.DemoKeyRequested3OperationCompleted == null)) {
                this.DemoKeyRequested3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnDemoKeyRequested3OperationCompleted);
            }
            this.InvokeAsync("DemoKeyRequested3", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        contact,
                        telephone,
                        email,
                        batch,
                        daysRemaining,
                        major,
                        minor,
                        applicationVersion,
                        coreVersion,
                        secondDemo}, this.DemoKeyRequested3OperationCompleted, userState);
        }
        
        private void OnDemoKeyRequested3OperationCompleted(object arg) {
            if ((this.DemoKeyRequested3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DemoKeyRequested3Completed(this, new DemoKeyRequested3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration-service.example/DemoKeyActivated", RequestNamespace="http://registration-service.example/", ResponseNamespace="http://registration-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DemoKeyActivated(string auth, string clientIP, string clientMachineName, string companyName, string key) {
            object[] results = this.Invoke("DemoKeyActivated", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginDemoKeyActivated(string auth, string clientIP, string clientMachineName, string companyName, string key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DemoKeyActivated", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key}, callback, asyncState);
        }
        
        public bool EndDemoKeyActivated(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void DemoKeyActivatedAsync(string auth, string clientIP, string clientMachineName, string companyName, string key) {
            this.DemoKeyActivatedAsync(auth, clientIP, clientMachineName, companyName, key, null);
        }
        
        public void DemoKeyActivatedAsync(string auth, string clientIP, string clientMachineName, string companyName, string key, object userState) {
            if ((this.DemoKeyActivatedOperationCompleted == null)) {
                this.DemoKeyActivatedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDemoKeyActivatedOperationCompleted);
            }
            this.InvokeAsync("DemoKeyActivated", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key}, this.DemoKeyActivatedOperationCompleted, userState);
        }
        
        private void OnDemoKeyActivatedOperationCompleted(object arg) {
            if ((this.DemoKeyActivatedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DemoKeyActivatedCompleted(this, new DemoKeyActivatedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration-service.example/KeyActivated", RequestNamespace="http://registration-service.example/", ResponseNamespace="http://registration-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string KeyActivated(string auth, string clientIP, string clientMachineName, string companyName, string key, string contact, string telephone, string email) {
            object[] results = this.Invoke("KeyActivated", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        contact,
                        telephone,
                        email});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginKeyActivated(string auth, string clientIP, string clientMachineName, string companyName, string key, string contact, string telephone, string email, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("KeyActivated", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        contact,
                        telephone,
                        email}, callback, asyncState);
        }
        
        public string EndKeyActivated(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void KeyActivatedAsync(string auth, string clientIP, string clientMachineName, string companyName, string key, string contact, string telephone, string email) {
            this.KeyActivatedAsync(auth, clientIP, clientMachineName, companyName, key, contact, telephone, email, null);
        }
        
        public void KeyActivatedAsync(string auth, string clientIP, string clientMachineName, string companyName, string key, string contact, string telephone, string email, object userState) {
            if ((this.KeyActivatedOperationCompleted == null)) {
                this.KeyActivatedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnKeyActivatedOperationCompleted);
            }
            this.InvokeAsync("KeyActivated", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        contact,
                        telephone,
                        email}, this.KeyActivatedOperationCompleted, userState);
        }
        
        private void OnKeyActivatedOperationCompleted(object arg) {
            if ((this.KeyActivatedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.KeyActivatedCompleted(this, new KeyActivatedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration-service.example/KeyActivated2", RequestNamespace="http://registration-service.example/", ResponseNamespace="http://registration-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string KeyActivated2(string auth, string clientIP, string clientMachineName, string companyName, string key, string contact, string telephone, string email, string batch) {
            object[] results = this.Invoke("KeyActivated2", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        contact,
                        telephone,
                        email,
                        batch});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginKeyActivated2(string auth, string clientIP, string clientMachineName, string companyName, string key, string contact, string telephone, string email, string batch, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("KeyActivated2", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        contact,
                        telephone,
                        email,
                        batch}, callback, asyncState);
        }
        
        public string EndKeyActivated2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void KeyActivated2Async(string auth, string clientIP, string clientMachineName, string companyName, string key, string contact, string telephone, string email, string batch) {
            this.KeyActivated2Async(auth, clientIP, clientMachineName, companyName, key, contact, telephone, email, batch, null);
        }
        
        public void KeyActivated2Async(string auth, string clientIP, string clientMachineName, string companyName, string key, string contact, string telephone, string email, string batch, object userState) {
            if ((this.KeyActivated2OperationCompleted == null)) {
                this.KeyActivated2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnKeyActivated2OperationCompleted);
            }
            this.InvokeAsync("KeyActivated2", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        contact,
                        telephone,
                        email,
                        batch}, this.KeyActivated2OperationCompleted, userState);
        }
        
        private void OnKeyActivated2OperationCompleted(object arg) {
            if ((this.KeyActivated2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.KeyActivated2Completed(this, new KeyActivated2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration-service.example/PaidFor", RequestNamespace="http://registration-service.example/", ResponseNamespace="http://registration-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool PaidFor(string auth, string clientIP, string clientMachineName, string companyName, string key) {
            object[] results = this.Invoke("PaidFor", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginPaidFor(string auth, string clientIP, string clientMachineName, string companyName, string key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PaidFor", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key}, callback, asyncState);
        }
        
        public bool EndPaidFor(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void PaidForAsync(string auth, string clientIP, string clientMachineName, string companyName, string key) {
            this.PaidForAsync(auth, clientIP, clientMachineName, companyName, key, null);
        }
        
        public void PaidForAsync(string auth, string clientIP, string clientMachineName, string companyName, string key, object userState) {
            if ((this.PaidForOperationCompleted == null)) {
                this.PaidForOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPaidForOperationCompleted);
            }
            this.InvokeAsync("PaidFor", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key}, this.PaidForOperationCompleted, userState);
        }
        
        private void OnPaidForOperationCompleted(object arg) {
            if ((this.PaidForCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PaidForCompleted(this, new PaidForCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration-service.example/IsActivated", RequestNamespace="http://registration-service.example/", ResponseNamespace="http://registration-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool IsActivated(string auth, string companyName, string key) {
            object[] results = this.Invoke("IsActivated", new object[] {
                        auth,
                        companyName,
                        key});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginIsActivated(string auth, string companyName, string key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("IsActivated", new object[] {
                        auth,
                        companyName,
                        key}, callback, asyncState);
        }
        
        public bool EndIsActivated(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void IsActivatedAsync(string auth, string companyName, string key) {
            this.IsActivatedAsync(auth, companyName, key, null);
        }
        
        public void IsActivatedAsync(string auth, string companyName, string key, object userState) {
            if ((this.IsActivatedOperationCompleted == null)) {
                this.IsActivatedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnIsActivatedOperationCompleted);
            }
            this.InvokeAsync("IsActivated", new object[] {
                        auth,
                        companyName,
                        key}, this.IsActivatedOperationCompleted, userState);
        }
        
        private void OnIsActivatedOperationCompleted(object arg) {
            if ((this.IsActivatedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.IsActivatedCompleted(this, new IsActivatedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration-service.example/GetSupersededCode", RequestNamespace="http://registration-service.example/", ResponseNamespace="http://registration-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetSupersededCode(string auth, string companyName, string key) {
            object[] results = this.Invoke("GetSupersededCode", new object[] {
                        auth,
                        companyName,
                        key});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetSupersededCode(string auth, string companyName, string key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetSupersededCode", new object[] {
                        auth,
                        companyName,
                        key}, callback, asyncState);
        }
        
        public string EndGetSupersededCode(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetSupersededCodeAsync(string auth, string companyName, string key) {
            this.GetSupersededCodeAsync(auth, companyName, key, null);
        }
        
        public void GetSupersededCodeAsync(string auth, string companyName, string key, object userState) {
            if ((this.GetSupersededCodeOperationCompleted == null)) {
                this.GetSupersededCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetSupersededCodeOperationCompleted);
            }
            this.InvokeAsync("GetSupersededCode", new object[] {
                        auth,
                        companyName,
                        key}, this.GetSupersededCodeOperationCompleted, userState);
        }
        
        private void OnGetSupersededCodeOperationCompleted(object arg) {
            if ((this.GetSupersededCodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetSupersededCodeCompleted(this, new GetSupersededCodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration-service.example/Activate", RequestNamespace="http://registration-service.example/", ResponseNamespace="http://registration-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Activate(string auth, string clientIP, string clientMachineName, string companyName, string key, bool withoutExpirationDate) {
            object[] results = this.Invoke("Activate", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        withoutExpirationDate});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginActivate(string auth, string clientIP, string clientMachineName, string companyName, string key, bool withoutExpirationDate, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Activate", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        withoutExpirationDate}, callback, asyncState);
        }
        
        public string EndActivate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void ActivateAsync(string auth, string clientIP, string clientMachineName, string companyName, string key, bool withoutExpirationDate) {
            this.ActivateAsync(auth, clientIP, clientMachineName, companyName, key, withoutExpirationDate, null);
        }
        
        public void ActivateAsync(string auth, string clientIP, string clientMachineName, string companyName, string key, bool withoutExpirationDate, object userState) {
            if ((this.ActivateOperationCompleted == null)) {
                this.ActivateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnActivateOperationCompleted);
            }
            this.InvokeAsync("Activate", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        withoutExpirationDate}, this.ActivateOperationCompleted, userState);
        }
        
        private void OnActivateOperationCompleted(object arg) {
            if ((this.ActivateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ActivateCompleted(this, new ActivateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration-service.example/GetRemoteActivationCode", RequestNamespace="http://registration-service.example/", ResponseNamespace="http://registration-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetRemoteActivationCode(string auth, string clientIP, string clientMachineName, string companyName, string key, int LicencesInUse) {
            object[] results = this.Invoke("GetRemoteActivationCode", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        LicencesInUse});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetRemoteActivationCode(string auth, string clientIP, string clientMachineName, string companyName, string key, int LicencesInUse, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetRemoteActivationCode", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        LicencesInUse}, callback, asyncState);
        }
        
        public string EndGetRemoteActivationCode(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetRemoteActivationCodeAsync(string auth, string clientIP, string clientMachineName, string companyName, string key, int LicencesInUse) {
            this.GetRemoteActivationCodeAsync(auth, clientIP, clientMachineName, companyName, key, LicencesInUse, null);
        }
        
        public void GetRemoteActivationCodeAsync(string auth, string clientIP, string clientMachineName, string companyName, string key, int LicencesInUse, object userState) {
            if ((this.GetRemoteActivationCodeOperationCompleted == null)) {
                this.GetRemoteActivationCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRemoteActivationCodeOperationCompleted);
            }
            this.InvokeAsync("GetRemoteActivationCode", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        LicencesInUse}, this.GetRemoteActivationCodeOperationCompleted, userState);
        }
        
        private void OnGetRemoteActivationCodeOperationCompleted(object arg) {
            if ((this.GetRemoteActivationCodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetRemoteActivationCodeCompleted(this, new GetRemoteActivationCodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration-service.example/GetGarroraJobsActivationCode", RequestNamespace="http://registration-service.example/", ResponseNamespace="http://registration-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetGarroraJobsActivationCode(string auth, string clientIP, string clientMachineName, string companyName, string key, int LicencesInUse) {
            object[] results = this.Invoke("GetGarroraJobsActivationCode", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        LicencesInUse});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetGarroraJobsActivationCode(string auth, string clientIP, string clientMachineName, string companyName, string key, int LicencesInUse, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetGarroraJobsActivationCode", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        LicencesInUse}, callback, asyncState);
        }
        
        public string EndGetGarroraJobsActivationCode(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetGarroraJobsActivationCodeAsync(string auth, string clientIP, string clientMachineName, string companyName, string key, int LicencesInUse) {
            this.GetGarroraJobsActivationCodeAsync(auth, clientIP, clientMachineName, companyName, key, LicencesInUse, null);
        }
        
        public void GetGarroraJobsActivationCodeAsync(string auth, string clientIP, string clientMachineName, string companyName, string key, int LicencesInUse, object userState) {
            if ((this.GetGarroraJobsActivationCodeOperationCompleted == null)) {
                this.GetGarroraJobsActivationCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetGarroraJobsActivationCodeOperationCompleted);
            }
            this.InvokeAsync("GetGarroraJobsActivationCode", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        LicencesInUse}, this.GetGarroraJobsActivationCodeOperationCompleted, userState);
        }
        
        private void OnGetGarroraJobsActivationCodeOperationCompleted(object arg) {
            if ((this.GetGarroraJobsActivationCodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetGarroraJobsActivationCodeCompleted(this, new GetGarroraJobsActivationCodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration-service.example/GetAnyRemote2016Code", RequestNamespace="http://registration-service.example/", ResponseNamespace="http://registration-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetAnyRemote2016Code(string auth, string clientIP, string clientMachineName, string companyName, string key, string minorFlavour, int LicencesInUse) {
            object[] results = this.Invoke("GetAnyRemote2016Code", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        minorFlavour,
                        LicencesInUse});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetAnyRemote2016Code(string auth, string clientIP, string clientMachineName, string companyName, string key, string minorFlavour, int LicencesInUse, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetAnyRemote2016Code", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        minorFlavour,
                        LicencesInUse}, callback, asyncState);
        }
        
        public string EndGetAnyRemote2016Code(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetAnyRemote2016CodeAsync(string auth, string clientIP, string clientMachineName, string companyName, string key, string minorFlavour, int LicencesInUse) {
            this.GetAnyRemote2016CodeAsync(auth, clientIP, clientMachineName, companyName, key, minorFlavour, LicencesInUse, null);
        }
        
        public void GetAnyRemote2016CodeAsync(string auth, string clientIP, string clientMachineName, string companyName, string key, string minorFlavour, int LicencesInUse, object userState) {
            if ((this.GetAnyRemote2016CodeOperationCompleted == null)) {
                this.GetAnyRemote2016CodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAnyRemote2016CodeOperationCompleted);
            }
            this.InvokeAsync("GetAnyRemote2016Code", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        minorFlavour,
                        LicencesInUse}, this.GetAnyRemote2016CodeOperationCompleted, userState);
        }
        
        private void OnGetAnyRemote2016CodeOperationCompleted(object arg) {
            if ((this.GetAnyRemote2016CodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAnyRemote2016CodeCompleted(this, new GetAnyRemote2016CodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration-service.example/GetAnyRemote2016CodeV2", RequestNamespace="http://registration-service.example/", ResponseNamespace="http://registration-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetAnyRemote2016CodeV2(string auth, string clientIP, string clientMachineName, string companyName, string key, string minorFlavour, int LicencesInUse) {
            object[] results = this.Invoke("GetAnyRemote2016CodeV2", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        minorFlavour,
                        LicencesInUse});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetAnyRemote2016CodeV2(string auth, string clientIP, string clientMachineName, string companyName, string key, string minorFlavour, int LicencesInUse, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetAnyRemote2016CodeV2", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        minorFlavour,
                        LicencesInUse}, callback, asyncState);
        }
        
        public string EndGetAnyRemote2016CodeV2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetAnyRemote2016CodeV2Async(string auth, string clientIP, string clientMachineName, string companyName, string key, string minorFlavour, int LicencesInUse) {
            this.GetAnyRemote2016CodeV2Async(auth, clientIP, clientMachineName, companyName, key, minorFlavour, LicencesInUse, null);
        }
        
        public void GetAnyRemote2016CodeV2Async(string auth, string clientIP, string clientMachineName, string companyName, string key, string minorFlavour, int LicencesInUse, object userState) {
            if ((this.GetAnyRemote2016CodeV2OperationCompleted == null)) {
                this.GetAnyRemote2016CodeV2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAnyRemote2016CodeV2OperationCompleted);
            }
            this.InvokeAsync("GetAnyRemote2016CodeV2", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        minorFlavour,
                        LicencesInUse}, this.GetAnyRemote2016CodeV2OperationCompleted, userState);
        }
        
        private void OnGetAnyRemote2016CodeV2OperationCompleted(object arg) {
            if ((this.GetAnyRemote2016CodeV2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAnyRemote2016CodeV2Completed(this, new GetAnyRemote2016CodeV2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration-service.example/Test", RequestNamespace="http://registration-service.example/", ResponseNamespace="http://registration-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Test(string auth, string clientIP, string clientMachineName, string companyName, string key, int LicencesInUse) {
            object[] results = this.Invoke("Test", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        LicencesInUse});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginTest(string auth, string clientIP, string clientMachineName, string companyName, string key, int LicencesInUse, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Test", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        LicencesInUse}, callback, asyncState);
        }
        
        public string EndTest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void TestAsync(string auth, string clientIP, string clientMachineName, string companyName, string key, int LicencesInUse) {
            this.TestAsync(auth, clientIP, clientMachineName, companyName, key, LicencesInUse, null);
        }
        
        public void TestAsync(string auth, string clientIP, string clientMachineName, string companyName, string key, int LicencesInUse, object userState) {
            if ((this.TestOperationCompleted == null)) {
                this.TestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTestOperationCompleted);
            }
            this.InvokeAsync("Test", new object[] {
                        auth,
                        clientIP,
                        clientMachineName,
                        companyName,
                        key,
                        LicencesInUse}, this.TestOperationCompleted, userState);
        }
        
        private void OnTestOperationCompleted(object arg) {
            if ((this.TestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TestCompleted(this, new TestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration-service.example/CheckRemote2016LicenceCode", RequestNamespace="http://registration-service.example/", ResponseNamespace="http://registration-service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CheckRemote2016LicenceCode(string auth, string companyName, string productCode) {
            object[] results = this.Invoke("CheckRemote2016LicenceCode", new object[] {
                        auth,
                        companyName,
                        productCode});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginCheckRemote2016LicenceCode(string auth, string companyName, string productCode, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CheckRemote2016LicenceCode", new object[] {
                        auth,
                        companyName,
                        productCode}, callback, asyncState);
        }
        
        public string EndCheckRemote2016LicenceCode(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void CheckRemote2016LicenceCodeAsync(string auth, string companyName, string productCode) {
            this.CheckRemote2016LicenceCodeAsync(auth, companyName, productCode, null);
        }
        
        public void CheckRemote2016LicenceCodeAsync(string auth, string companyName, string productCode, object userState) {
            if ((this.CheckRemote2016LicenceCodeOperationCompleted == null)) {
                this.CheckRemote2016LicenceCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCheckRemote2016LicenceCodeOperationCompleted);
            }
            this.InvokeAsync("CheckRemote2016LicenceCode", new object[] {
                        auth,
                        companyName,
                        productCode}, this.CheckRemote2016LicenceCodeOperationCompleted, userState);
        }
        
        private void OnCheckRemote2016LicenceCodeOperationCompleted(object arg) {
            if ((this.CheckRemote2016LicenceCodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CheckRemote2016LicenceCodeCompleted(this, new CheckRemote2016LicenceCodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
}
