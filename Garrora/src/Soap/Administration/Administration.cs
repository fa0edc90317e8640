namespace Garrora.Soap.Administration {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="AdministrationSoap", Namespace="http://soapservice.vendor.example/")]
    public class Administration : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback TestOperationCompleted;
        
        private System.Threading.SendOrPostCallback RebuildOperationCompleted;
        
        public Administration() {
            this.Url = TConst.AdminSoap.Url;
        }
        
        public event TestCompletedEventHandler TestCompleted;
        
        public event RebuildCompletedEventHandler RebuildCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://soapservice.vendor.example/Test", RequestNamespace="http://soapservice.vendor.example/", ResponseNamespace="http://soapservice.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Test(string key) {
            object[] results = this.Invoke("Test", new object[] {
                        key});
        }
        
        public System.IAsyncResult BeginTest(string key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Test", new object[] {
                        key}, callback, asyncState);
        }
        
        public void EndTest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
        }
        
        public void TestAsync(string key) {
            this.TestAsync(key, null);
        }
        
        public void TestAsync(string key, object userState) {
            if ((this.TestOperationCompleted == null)) {
                this.TestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTestOperationCompleted);
            }
            this.InvokeAsync("Test", new object[] {
                        key}, this.TestOperationCompleted, userState);
        }
        
        private void OnTestOperationCompleted(object arg) {
            if ((this.TestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TestCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://soapservice.vendor.example/Rebuild", RequestNamespace="http://soapservice.vendor.example/", ResponseNamespace="http://soapservice.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Rebuild(string key) {
            object[] results = this.Invoke("Rebuild", new object[] {
                        key});
        }
        
        public System.IAsyncResult BeginRebuild(string key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Rebuild", new object[] {
                        key}, callback, asyncState);
        }
        
        public void EndRebuild(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
        }
        
        public void RebuildAsync(string key) {
            this.RebuildAsync(key, null);
        }
        
        public void RebuildAsync(string key, object userState) {
            if ((this.RebuildOperationCompleted == null)) {
                this.RebuildOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRebuildOperationCompleted);
            }
            this.InvokeAsync("Rebuild", new object[] {
                        key}, this.RebuildOperationCompleted, userState);
        }
        
        private void OnRebuildOperationCompleted(object arg) {
            if ((this.RebuildCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RebuildCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
}
