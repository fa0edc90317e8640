namespace Garrora.Soap.SMS {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="TSMSSOAPServiceSoap", Namespace="http://sms.telnovia.net/SOAP/")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(TSMSResults))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(TSMSUser))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(TSMSMessage))]
    public partial class TSMSSOAPService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback sendSMSOperationCompleted;
        
        private System.Threading.SendOrPostCallback checkSMSOperationCompleted;
        
        private System.Threading.SendOrPostCallback getSMSOperationCompleted;
        
        private System.Threading.SendOrPostCallback getUserInfoOperationCompleted;

        /// <remarks/>
        public TSMSSOAPService() {
            this.Url = "https://sms-gateway.example/soap/SMSService.asmx";
        }
        
        /// <remarks/>
        public event sendSMSCompletedEventHandler sendSMSCompleted;
        
        /// <remarks/>
        public event checkSMSCompletedEventHandler checkSMSCompleted;
        
        /// <remarks/>
        public event getSMSCompletedEventHandler getSMSCompleted;
        
        /// <remarks/>
        public event getUserInfoCompletedEventHandler getUserInfoCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://sms.telnovia.net/SOAP/sendSMS", RequestNamespace="http://sms.telnovia.net/SOAP/", ResponseNamespace="http://sms.telnovia.net/SOAP/")]
        public TSOAPResults sendSMS(TSOAPSMSMessage values, TSOAPUser userInfo) {
            object[] results = this.Invoke("sendSMS", new object[] {
                        values,
                        userInfo});
            return ((TSOAPResults)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsendSMS(TSOAPSMSMessage values, TSOAPUser userInfo, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("sendSMS", new object[] {
                        values,
                        userInfo}, callback, asyncState);
        }
        
        /// <remarks/>
        public TSOAPResults EndsendSMS(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((TSOAPResults)(results[0]));
        }
        
        /// <remarks/>
        public void sendSMSAsync(TSOAPSMSMessage values, TSOAPUser userInfo) {
            this.sendSMSAsync(values, userInfo, null);
        }
        
        /// <remarks/>
        public void sendSMSAsync(TSOAPSMSMessage values, TSOAPUser userInfo, object userState) {
            if ((this.sendSMSOperationCompleted == null)) {
                this.sendSMSOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsendSMSOperationCompleted);
            }
            this.InvokeAsync("sendSMS", new object[] {
                        values,
                        userInfo}, this.sendSMSOperationCompleted, userState);
        }
        
        private void OnsendSMSOperationCompleted(object arg) {
            if ((this.sendSMSCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.sendSMSCompleted(this, new sendSMSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://sms.telnovia.net/SOAP/checkSMS", RequestNamespace="http://sms.telnovia.net/SOAP/", ResponseNamespace="http://sms.telnovia.net/SOAP/")]
        public int checkSMS(TSOAPUser oSMSAuthentication) {
            object[] results = this.Invoke("checkSMS", new object[] {
                        oSMSAuthentication});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegincheckSMS(TSOAPUser oSMSAuthentication, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("checkSMS", new object[] {
                        oSMSAuthentication}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndcheckSMS(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void checkSMSAsync(TSOAPUser oSMSAuthentication) {
            this.checkSMSAsync(oSMSAuthentication, null);
        }
        
        /// <remarks/>
        public void checkSMSAsync(TSOAPUser oSMSAuthentication, object userState) {
            if ((this.checkSMSOperationCompleted == null)) {
                this.checkSMSOperationCompleted = new System.Threading.SendOrPostCallback(this.OncheckSMSOperationCompleted);
            }
            this.InvokeAsync("checkSMS", new object[] {
                        oSMSAuthentication}, this.checkSMSOperationCompleted, userState);
        }
        
        private void OncheckSMSOperationCompleted(object arg) {
            if ((this.checkSMSCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.checkSMSCompleted(this, new checkSMSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://sms.telnovia.net/SOAP/getSMS", RequestNamespace="http://sms.telnovia.net/SOAP/", ResponseNamespace="http://sms.telnovia.net/SOAP/")]
        public TSOAPSMSMessage getSMS(int ID, TSOAPUser oSMSAuthentication) {
            object[] results = this.Invoke("getSMS", new object[] {
                        ID,
                        oSMSAuthentication});
            return ((TSOAPSMSMessage)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetSMS(int ID, TSOAPUser oSMSAuthentication, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getSMS", new object[] {
                        ID,
                        oSMSAuthentication}, callback, asyncState);
        }
        
        /// <remarks/>
        public TSOAPSMSMessage EndgetSMS(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((TSOAPSMSMessage)(results[0]));
        }
        
        /// <remarks/>
        public void getSMSAsync(int ID, TSOAPUser oSMSAuthentication) {
            this.getSMSAsync(ID, oSMSAuthentication, null);
        }
        
        /// <remarks/>
        public void getSMSAsync(int ID, TSOAPUser oSMSAuthentication, object userState) {
            if ((this.getSMSOperationCompleted == null)) {
                this.getSMSOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSMSOperationCompleted);
            }
            this.InvokeAsync("getSMS", new object[] {
                        ID,
                        oSMSAuthentication}, this.getSMSOperationCompleted, userState);
        }
        
        private void OngetSMSOperationCompleted(object arg) {
            if ((this.getSMSCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getSMSCompleted(this, new getSMSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://sms.telnovia.net/SOAP/getUserInfo", RequestNamespace="http://sms.telnovia.net/SOAP/", ResponseNamespace="http://sms.telnovia.net/SOAP/")]
        public TSOAPUser getUserInfo(TSOAPUser oUser) {
            object[] results = this.Invoke("getUserInfo", new object[] {
                        oUser});
            return ((TSOAPUser)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetUserInfo(TSOAPUser oUser, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getUserInfo", new object[] {
                        oUser}, callback, asyncState);
        }
        
        /// <remarks/>
        public TSOAPUser EndgetUserInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((TSOAPUser)(results[0]));
        }
        
        /// <remarks/>
        public void getUserInfoAsync(TSOAPUser oUser) {
            this.getUserInfoAsync(oUser, null);
        }
        
        /// <remarks/>
        public void getUserInfoAsync(TSOAPUser oUser, object userState) {
            if ((this.getUserInfoOperationCompleted == null)) {
                this.getUserInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserInfoOperationCompleted);
            }
            this.InvokeAsync("getUserInfo", new object[] {
                        oUser}, this.getUserInfoOperationCompleted, userState);
        }
        
        private void OngetUserInfoOperationCompleted(object arg) {
            if ((this.getUserInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUserInfoCompleted(this, new getUserInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://sms.telnovia.net/SOAP/")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(TSOAPResults))]
    [System.Serializable()]
    public partial class TSMSResults {
        
        private int creditsLeftField;
        
        private int customerCreditsLeftField;
        
        private object garroraUserIDField;
        
        private object garroraCompanyIDField;
        
        private string resultField;
        
        private string serverStringField;
        
        private string errorMessageField;
        
        private int errorCodeField;
        
        /// <remarks/>
        public int creditsLeft {
            get {
                return this.creditsLeftField;
            }
            set {
                this.creditsLeftField = value;
            }
        }
        
        /// <remarks/>
        public int customerCreditsLeft {
            get {
                return this.customerCreditsLeftField;
            }
            set {
                this.customerCreditsLeftField = value;
            }
        }
        
        /// <remarks/>
        public object GarroraUserID {
            get {
                return this.garroraUserIDField;
            }
            set {
                this.garroraUserIDField = value;
            }
        }
        
        /// <remarks/>
        public object GarroraCompanyID {
            get {
                return this.garroraCompanyIDField;
            }
            set {
                this.garroraCompanyIDField = value;
            }
        }
        
        /// <remarks/>
        public string result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
        
        /// <remarks/>
        public string serverString {
            get {
                return this.serverStringField;
            }
            set {
                this.serverStringField = value;
            }
        }
        
        /// <remarks/>
        public string errorMessage {
            get {
                return this.errorMessageField;
            }
            set {
                this.errorMessageField = value;
            }
        }
        
        /// <remarks/>
        public int errorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://sms.telnovia.net/SOAP/")]
    [System.Serializable()]
    public partial class TSOAPResults : TSMSResults {
        
        private string _DEBUGField;
        
        /// <remarks/>
        public string _DEBUG {
            get {
                return this._DEBUGField;
            }
            set {
                this._DEBUGField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://sms.telnovia.net/SOAP/")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(TSOAPSMSMessage))]
    [System.Serializable()]
    public partial class TSMSMessage {
        
        private int singleMessageLengthField;
        
        private string fromNumberField;
        
        private string toNumberField;
        
        private string messageBodyField;
        
        private int numberBankIDField;
        
        /// <remarks/>
        public int SingleMessageLength {
            get {
                return this.singleMessageLengthField;
            }
            set {
                this.singleMessageLengthField = value;
            }
        }
        
        /// <remarks/>
        public string fromNumber {
            get {
                return this.fromNumberField;
            }
            set {
                this.fromNumberField = value;
            }
        }
        
        /// <remarks/>
        public string toNumber {
            get {
                return this.toNumberField;
            }
            set {
                this.toNumberField = value;
            }
        }
        
        /// <remarks/>
        public string messageBody {
            get {
                return this.messageBodyField;
            }
            set {
                this.messageBodyField = value;
            }
        }
        
        /// <remarks/>
        public int numberBankID {
            get {
                return this.numberBankIDField;
            }
            set {
                this.numberBankIDField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://sms.telnovia.net/SOAP/")]
    [System.Serializable()]
    public partial class TSOAPSMSMessage : TSMSMessage {
        
        private int idField;
        
        private bool testModeField;
        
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
        public bool testMode {
            get {
                return this.testModeField;
            }
            set {
                this.testModeField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://sms.telnovia.net/SOAP/")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(TSOAPUser))]
    [System.Serializable()]
    public partial class TSMSUser {
        
        private string usernameField;
        
        private string passwordField;
        
        private int customerCreditsLeftField;
        
        private string companyNameField;
        
        private System.DateTime lastUsedField;
        
        private string incomingNumberField;
        
        private int totalInField;
        
        private int totalOutField;
        
        private int userIDField;
        
        private int companyIDField;
        
        /// <remarks/>
        public string username {
            get {
                return this.usernameField;
            }
            set {
                this.usernameField = value;
            }
        }
        
        /// <remarks/>
        public string password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
        
        /// <remarks/>
        public int customerCreditsLeft {
            get {
                return this.customerCreditsLeftField;
            }
            set {
                this.customerCreditsLeftField = value;
            }
        }
        
        /// <remarks/>
        public string companyName {
            get {
                return this.companyNameField;
            }
            set {
                this.companyNameField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime lastUsed {
            get {
                return this.lastUsedField;
            }
            set {
                this.lastUsedField = value;
            }
        }
        
        /// <remarks/>
        public string incomingNumber {
            get {
                return this.incomingNumberField;
            }
            set {
                this.incomingNumberField = value;
            }
        }
        
        /// <remarks/>
        public int totalIn {
            get {
                return this.totalInField;
            }
            set {
                this.totalInField = value;
            }
        }
        
        /// <remarks/>
        public int totalOut {
            get {
                return this.totalOutField;
            }
            set {
                this.totalOutField = value;
            }
        }
        
        /// <remarks/>
        public int userID {
            get {
                return this.userIDField;
            }
            set {
                this.userIDField = value;
            }
        }
        
        /// <remarks/>
        public int companyID {
            get {
                return this.companyIDField;
            }
            set {
                this.companyIDField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://sms.telnovia.net/SOAP/")]
    [System.Serializable()]
    public partial class TSOAPUser : TSMSUser {
    }
}
