namespace Garrora.Soap.Client {
    
    /// <summary>
    /// Runs the data layer's SQL on a database server reached over SOAP (Sql.Soap). The caller sets
    /// Url from TConst.ClientService before each call.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="TransportSoap", Namespace="http://soapservice.vendor.example/")]
    public class Transport : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback ExecuteSQLGetFirstValueSOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExecuteGetFirstValueOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExecuteOperationCompleted;
        
        private System.Threading.SendOrPostCallback RunSqlOperationCompleted;
        
        private System.Threading.SendOrPostCallback DoUpdateSOAPOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetServerNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetInstanceNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDatabaseNameOperationCompleted;
        
        public Transport() {
        }
        
        public event ExecuteSQLGetFirstValueSCompletedEventHandler ExecuteSQLGetFirstValueSCompleted;
        
        public event ExecuteGetFirstValueCompletedEventHandler ExecuteGetFirstValueCompleted;
        
        public event ExecuteCompletedEventHandler ExecuteCompleted;
        
        public event RunSqlCompletedEventHandler RunSqlCompleted;
        
        public event DoUpdateSOAPCompletedEventHandler DoUpdateSOAPCompleted;
        
        public event GetServerNameCompletedEventHandler GetServerNameCompleted;
        
        public event GetInstanceNameCompletedEventHandler GetInstanceNameCompleted;
        
        public event GetDatabaseNameCompletedEventHandler GetDatabaseNameCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://soapservice.vendor.example/ExecuteSQLGetFirstValueS", RequestNamespace="http://soapservice.vendor.example/", ResponseNamespace="http://soapservice.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ExecuteSQLGetFirstValueS(string key, string sql) {
            object[] results = this.Invoke("ExecuteSQLGetFirstValueS", new object[] {
                        key,
                        sql});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginExecuteSQLGetFirstValueS(string key, string sql, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ExecuteSQLGetFirstValueS", new object[] {
                        key,
                        sql}, callback, asyncState);
        }
        
        public string EndExecuteSQLGetFirstValueS(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void ExecuteSQLGetFirstValueSAsync(string key, string sql) {
            this.ExecuteSQLGetFirstValueSAsync(key, sql, null);
        }
        
        public void ExecuteSQLGetFirstValueSAsync(string key, string sql, object userState) {
            if ((this.ExecuteSQLGetFirstValueSOperationCompleted == null)) {
                this.ExecuteSQLGetFirstValueSOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExecuteSQLGetFirstValueSOperationCompleted);
            }
            this.InvokeAsync("ExecuteSQLGetFirstValueS", new object[] {
                        key,
                        sql}, this.ExecuteSQLGetFirstValueSOperationCompleted, userState);
        }
        
        private void OnExecuteSQLGetFirstValueSOperationCompleted(object arg) {
            if ((this.ExecuteSQLGetFirstValueSCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ExecuteSQLGetFirstValueSCompleted(this, new ExecuteSQLGetFirstValueSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://soapservice.vendor.example/ExecuteGetFirstValue", RequestNamespace="http://soapservice.vendor.example/", ResponseNamespace="http://soapservice.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> ExecuteGetFirstValue(string key, string sql) {
            object[] results = this.Invoke("ExecuteGetFirstValue", new object[] {
                        key,
                        sql});
            return ((System.Nullable<int>)(results[0]));
        }
        
        public System.IAsyncResult BeginExecuteGetFirstValue(string key, string sql, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ExecuteGetFirstValue", new object[] {
                        key,
                        sql}, callback, asyncState);
        }
        
        public System.Nullable<int> EndExecuteGetFirstValue(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Nullable<int>)(results[0]));
        }
        
        public void ExecuteGetFirstValueAsync(string key, string sql) {
            this.ExecuteGetFirstValueAsync(key, sql, null);
        }
        
        public void ExecuteGetFirstValueAsync(string key, string sql, object userState) {
            if ((this.ExecuteGetFirstValueOperationCompleted == null)) {
                this.ExecuteGetFirstValueOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExecuteGetFirstValueOperationCompleted);
            }
            this.InvokeAsync("ExecuteGetFirstValue", new object[] {
                        key,
                        sql}, this.ExecuteGetFirstValueOperationCompleted, userState);
        }
        
        private void OnExecuteGetFirstValueOperationCompleted(object arg) {
            if ((this.ExecuteGetFirstValueCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ExecuteGetFirstValueCompleted(this, new ExecuteGetFirstValueCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://soapservice.vendor.example/Execute", RequestNamespace="http://soapservice.vendor.example/", ResponseNamespace="http://soapservice.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool Execute(string key, string sql, bool exceptionOnError) {
            object[] results = this.Invoke("Execute", new object[] {
                        key,
                        sql,
                        exceptionOnError});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginExecute(string key, string sql, bool exceptionOnError, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Execute", new object[] {
                        key,
                        sql,
                        exceptionOnError}, callback, asyncState);
        }
        
        public bool EndExecute(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void ExecuteAsync(string key, string sql, bool exceptionOnError) {
            this.ExecuteAsync(key, sql, exceptionOnError, null);
        }
        
        public void ExecuteAsync(string key, string sql, bool exceptionOnError, object userState) {
            if ((this.ExecuteOperationCompleted == null)) {
                this.ExecuteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExecuteOperationCompleted);
            }
            this.InvokeAsync("Execute", new object[] {
                        key,
                        sql,
                        exceptionOnError}, this.ExecuteOperationCompleted, userState);
        }
        
        private void OnExecuteOperationCompleted(object arg) {
            if ((this.ExecuteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ExecuteCompleted(this, new ExecuteCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://soapservice.vendor.example/RunSql", RequestNamespace="http://soapservice.vendor.example/", ResponseNamespace="http://soapservice.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet RunSql(string key, string sql) {
            object[] results = this.Invoke("RunSql", new object[] {
                        key,
                        sql});
            return ((System.Data.DataSet)(results[0]));
        }
        
        public System.IAsyncResult BeginRunSql(string key, string sql, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RunSql", new object[] {
                        key,
                        sql}, callback, asyncState);
        }
        
        public System.Data.DataSet EndRunSql(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Data.DataSet)(results[0]));
        }
        
        public void RunSqlAsync(string key, string sql) {
            this.RunSqlAsync(key, sql, null);
        }
        
        public void RunSqlAsync(string key, string sql, object userState) {
            if ((this.RunSqlOperationCompleted == null)) {
                this.RunSqlOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRunSqlOperationCompleted);
            }
            this.InvokeAsync("RunSql", new object[] {
                        key,
                        sql}, this.RunSqlOperationCompleted, userState);
        }
        
        private void OnRunSqlOperationCompleted(object arg) {
            if ((this.RunSqlCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RunSqlCompleted(this, new RunSqlCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://soapservice.vendor.example/DoUpdateSOAP", RequestNamespace="http://soapservice.vendor.example/", ResponseNamespace="http://soapservice.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int DoUpdateSOAP(string key, string tableName, int id, string[] cols, object[] colsValues, string[] colsType, ref int versionNumber, bool isDraft) {
            object[] results = this.Invoke("DoUpdateSOAP", new object[] {
                        key,
                        tableName,
                        id,
                        cols,
                        colsValues,
                        colsType,
                        versionNumber,
                        isDraft});
            versionNumber = ((int)(results[1]));
            return ((int)(results[0]));
        }
        
        public System.IAsyncResult BeginDoUpdateSOAP(string key, string tableName, int id, string[] cols, object[] colsValues, string[] colsType, int versionNumber, bool isDraft, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DoUpdateSOAP", new object[] {
                        key,
                        tableName,
                        id,
                        cols,
                        colsValues,
                        colsType,
                        versionNumber,
                        isDraft}, callback, asyncState);
        }
        
        public int EndDoUpdateSOAP(System.IAsyncResult asyncResult, out int versionNumber) {
            object[] results = this.EndInvoke(asyncResult);
            versionNumber = ((int)(results[1]));
            return ((int)(results[0]));
        }
        
        public void DoUpdateSOAPAsync(string key, string tableName, int id, string[] cols, object[] colsValues, string[] colsType, int versionNumber, bool isDraft) {
            this.DoUpdateSOAPAsync(key, tableName, id, cols, colsValues, colsType, versionNumber, isDraft, null);
        }
        
        public void DoUpdateSOAPAsync(string key, string tableName, int id, string[] cols, object[] colsValues, string[] colsType, int versionNumber, bool isDraft, object userState) {
            if ((this.DoUpdateSOAPOperationCompleted == null)) {
                this.DoUpdateSOAPOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDoUpdateSOAPOperationCompleted);
            }
            this.InvokeAsync("DoUpdateSOAP", new object[] {
                        key,
                        tableName,
                        id,
                        cols,
                        colsValues,
                        colsType,
                        versionNumber,
                        isDraft}, this.DoUpdateSOAPOperationCompleted, userState);
        }
        
        private void OnDoUpdateSOAPOperationCompleted(object arg) {
            if ((this.DoUpdateSOAPCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DoUpdateSOAPCompleted(this, new DoUpdateSOAPCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://soapservice.vendor.example/GetServerName", RequestNamespace="http://soapservice.vendor.example/", ResponseNamespace="http://soapservice.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetServerName(string key) {
            object[] results = this.Invoke("GetServerName", new object[] {
                        key});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetServerName(string key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetServerName", new object[] {
                        key}, callback, asyncState);
        }
        
        public string EndGetServerName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetServerNameAsync(string key) {
            this.GetServerNameAsync(key, null);
        }
        
        public void GetServerNameAsync(string key, object userState) {
            if ((this.GetServerNameOperationCompleted == null)) {
                this.GetServerNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetServerNameOperationCompleted);
            }
            this.InvokeAsync("GetServerName", new object[] {
                        key}, this.GetServerNameOperationCompleted, userState);
        }
        
        private void OnGetServerNameOperationCompleted(object arg) {
            if ((this.GetServerNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetServerNameCompleted(this, new GetServerNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://soapservice.vendor.example/GetInstanceName", RequestNamespace="http://soapservice.vendor.example/", ResponseNamespace="http://soapservice.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetInstanceName(string key) {
            object[] results = this.Invoke("GetInstanceName", new object[] {
                        key});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetInstanceName(string key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetInstanceName", new object[] {
                        key}, callback, asyncState);
        }
        
        public string EndGetInstanceName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetInstanceNameAsync(string key) {
            this.GetInstanceNameAsync(key, null);
        }
        
        public void GetInstanceNameAsync(string key, object userState) {
            if ((this.GetInstanceNameOperationCompleted == null)) {
                this.GetInstanceNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetInstanceNameOperationCompleted);
            }
            this.InvokeAsync("GetInstanceName", new object[] {
                        key}, this.GetInstanceNameOperationCompleted, userState);
        }
        
        private void OnGetInstanceNameOperationCompleted(object arg) {
            if ((this.GetInstanceNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetInstanceNameCompleted(this, new GetInstanceNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://soapservice.vendor.example/GetDatabaseName", RequestNamespace="http://soapservice.vendor.example/", ResponseNamespace="http://soapservice.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDatabaseName(string key) {
            object[] results = this.Invoke("GetDatabaseName", new object[] {
                        key});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetDatabaseName(string key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetDatabaseName", new object[] {
                        key}, callback, asyncState);
        }
        
        public string EndGetDatabaseName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetDatabaseNameAsync(string key) {
            this.GetDatabaseNameAsync(key, null);
        }
        
        public void GetDatabaseNameAsync(string key, object userState) {
            if ((this.GetDatabaseNameOperationCompleted == null)) {
                this.GetDatabaseNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDatabaseNameOperationCompleted);
            }
            this.InvokeAsync("GetDatabaseName", new object[] {
                        key}, this.GetDatabaseNameOperationCompleted, userState);
        }
        
        private void OnGetDatabaseNameOperationCompleted(object arg) {
            if ((this.GetDatabaseNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDatabaseNameCompleted(this, new GetDatabaseNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
}
