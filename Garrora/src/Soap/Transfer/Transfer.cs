namespace Garrora.Soap.Transfer
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "TransferSoap", Namespace = "http://backup-transfer.example/")]
    public class Transfer : System.Web.Services.Protocols.SoapHttpClientProtocol
    {

        private System.Threading.SendOrPostCallback GetVersionOperationCompleted;

        private System.Threading.SendOrPostCallback CoreVersionOperationCompleted;

        private System.Threading.SendOrPostCallback PrepareFileOperationCompleted;

        private System.Threading.SendOrPostCallback SendFileOperationCompleted;

        private System.Threading.SendOrPostCallback FileSentOperationCompleted;

        private System.Threading.SendOrPostCallback ReceiveFileOperationCompleted;

        private System.Threading.SendOrPostCallback JoinFilesOperationCompleted;

        private System.Threading.SendOrPostCallback MoveFileOperationCompleted;

        private System.Threading.SendOrPostCallback GetJobNameOperationCompleted;

        private System.Threading.SendOrPostCallback UpdateOrCreateClientIDOperationCompleted;

        private System.Threading.SendOrPostCallback CheckDatabaseStateOperationCompleted;

        private System.Threading.SendOrPostCallback PrepareJobOperationCompleted;

        private System.Threading.SendOrPostCallback AboutToSendOperationCompleted;

        private System.Threading.SendOrPostCallback MarkFileAsCompleteOperationCompleted;

        private System.Threading.SendOrPostCallback MarkAsCompleteOperationCompleted;

        private System.Threading.SendOrPostCallback ChkForExistingFileOperationCompleted;

        private System.Threading.SendOrPostCallback DeleteFileOperationCompleted;

        private System.Threading.SendOrPostCallback GetListOfJobsOperationCompleted;

        private System.Threading.SendOrPostCallback GetListOfJobItemsOperationCompleted;

        private System.Threading.SendOrPostCallback GetFileNameOperationCompleted;

        private System.Threading.SendOrPostCallback DoesFileExistOperationCompleted;

        private System.Threading.SendOrPostCallback GetCodeOperationCompleted;

        private System.Threading.SendOrPostCallback DeleteBackupFilesOperationCompleted;

        private System.Threading.SendOrPostCallback CanBackupOperationCompleted;

        private System.Threading.SendOrPostCallback GetBackupASAPOperationCompleted;

        private System.Threading.SendOrPostCallback SetBackupASAPOperationCompleted;

        private System.Threading.SendOrPostCallback GetLastBackupDateOperationCompleted;

        private System.Threading.SendOrPostCallback GetNextBackupDueDateOperationCompleted;

        private System.Threading.SendOrPostCallback SetNextBackupDueDateOperationCompleted;

        public Transfer()
        {
            this.Url = "http://backup-transfer.example/service/transfer.asmx";
        }

        public event GetVersionCompletedEventHandler GetVersionCompleted;

        public event CoreVersionCompletedEventHandler CoreVersionCompleted;

        public event PrepareFileCompletedEventHandler PrepareFileCompleted;

        public event SendFileCompletedEventHandler SendFileCompleted;

        public event FileSentCompletedEventHandler FileSentCompleted;

        public event ReceiveFileCompletedEventHandler ReceiveFileCompleted;

        public event JoinFilesCompletedEventHandler JoinFilesCompleted;

        public event MoveFileCompletedEventHandler MoveFileCompleted;

        public event GetJobNameCompletedEventHandler GetJobNameCompleted;

        public event UpdateOrCreateClientIDCompletedEventHandler UpdateOrCreateClientIDCompleted;

        public event CheckDatabaseStateCompletedEventHandler CheckDatabaseStateCompleted;

        public event PrepareJobCompletedEventHandler PrepareJobCompleted;

        public event AboutToSendCompletedEventHandler AboutToSendCompleted;

        public event MarkFileAsCompleteCompletedEventHandler MarkFileAsCompleteCompleted;

        public event MarkAsCompleteCompletedEventHandler MarkAsCompleteCompleted;

        public event ChkForExistingFileCompletedEventHandler ChkForExistingFileCompleted;

        public event DeleteFileCompletedEventHandler DeleteFileCompleted;

        public event GetListOfJobsCompletedEventHandler GetListOfJobsCompleted;

        public event GetListOfJobItemsCompletedEventHandler GetListOfJobItemsCompleted;

        public event GetFileNameCompletedEventHandler GetFileNameCompleted;

        public event DoesFileExistCompletedEventHandler DoesFileExistCompleted;

        public event GetCodeCompletedEventHandler GetCodeCompleted;

        public event DeleteBackupFilesCompletedEventHandler DeleteBackupFilesCompleted;

        public event CanBackupCompletedEventHandler CanBackupCompleted;

        public event GetBackupASAPCompletedEventHandler GetBackupASAPCompleted;

        public event SetBackupASAPCompletedEventHandler SetBackupASAPCompleted;

        public event GetLastBackupDateCompletedEventHandler GetLastBackupDateCompleted;

        public event GetNextBackupDueDateCompletedEventHandler GetNextBackupDueDateCompleted;

        public event SetNextBackupDueDateCompletedEventHandler SetNextBackupDueDateCompleted;

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/GetVersion", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetVersion()
        {
            object[] results = this.Invoke("GetVersion", new object[0]);
            return ((string)(results[0]));
        }

        public System.IAsyncResult BeginGetVersion(System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("GetVersion", new object[0], callback, asyncState);
        }

        public string EndGetVersion(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        public void GetVersionAsync()
        {
            this.GetVersionAsync(null);
        }

        public void GetVersionAsync(object userState)
        {
            if ((this.GetVersionOperationCompleted == null))
            {
                this.GetVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetVersionOperationCompleted);
            }
            this.InvokeAsync("GetVersion", new object[0], this.GetVersionOperationCompleted, userState);
        }

        private void OnGetVersionOperationCompleted(object arg)
        {
            if ((this.GetVersionCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetVersionCompleted(this, new GetVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/CoreVersion", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CoreVersion()
        {
            object[] results = this.Invoke("CoreVersion", new object[0]);
            return ((string)(results[0]));
        }

        public System.IAsyncResult BeginCoreVersion(System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("CoreVersion", new object[0], callback, asyncState);
        }

        public string EndCoreVersion(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        public void CoreVersionAsync()
        {
            this.CoreVersionAsync(null);
        }

        public void CoreVersionAsync(object userState)
        {
            if ((this.CoreVersionOperationCompleted == null))
            {
                this.CoreVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCoreVersionOperationCompleted);
            }
            this.InvokeAsync("CoreVersion", new object[0], this.CoreVersionOperationCompleted, userState);
        }

        private void OnCoreVersionOperationCompleted(object arg)
        {
            if ((this.CoreVersionCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CoreVersionCompleted(this, new CoreVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/PrepareFile", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] PrepareFile(string auth, string filename, string folderName, ref long fileSize, ref string returnMessage)
        {
            object[] results = this.Invoke("PrepareFile", new object[] {
                        auth,
                        filename,
                        folderName,
                        fileSize,
                        returnMessage});
            fileSize = ((long)(results[1]));
            returnMessage = ((string)(results[2]));
            return ((string[])(results[0]));
        }

        public System.IAsyncResult BeginPrepareFile(string auth, string filename, string folderName, long fileSize, string returnMessage, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("PrepareFile", new object[] {
                        auth,
                        filename,
                        folderName,
                        fileSize,
                        returnMessage}, callback, asyncState);
        }

        public string[] EndPrepareFile(System.IAsyncResult asyncResult, out long fileSize, out string returnMessage)
        {
            object[] results = this.EndInvoke(asyncResult);
            fileSize = ((long)(results[1]));
            returnMessage = ((string)(results[2]));
            return ((string[])(results[0]));
        }

        public void PrepareFileAsync(string auth, string filename, string folderName, long fileSize, string returnMessage)
        {
            this.PrepareFileAsync(auth, filename, folderName, fileSize, returnMessage, null);
        }

        public void PrepareFileAsync(string auth, string filename, string folderName, long fileSize, string returnMessage, object userState)
        {
            if ((this.PrepareFileOperationCompleted == null))
            {
                this.PrepareFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPrepareFileOperationCompleted);
            }
            this.InvokeAsync("PrepareFile", new object[] {
                        auth,
                        filename,
                        folderName,
                        fileSize,
                        returnMessage}, this.PrepareFileOperationCompleted, userState);
        }

        private void OnPrepareFileOperationCompleted(object arg)
        {
            if ((this.PrepareFileCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PrepareFileCompleted(this, new PrepareFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/SendFile", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SendFile(string auth, string filename, ref string returnMessage)
        {
            object[] results = this.Invoke("SendFile", new object[] {
                        auth,
                        filename,
                        returnMessage});
            returnMessage = ((string)(results[1]));
            return ((string)(results[0]));
        }

        public System.IAsyncResult BeginSendFile(string auth, string filename, string returnMessage, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("SendFile", new object[] {
                        auth,
                        filename,
                        returnMessage}, callback, asyncState);
        }

        public string EndSendFile(System.IAsyncResult asyncResult, out string returnMessage)
        {
            object[] results = this.EndInvoke(asyncResult);
            returnMessage = ((string)(results[1]));
            return ((string)(results[0]));
        }

        public void SendFileAsync(string auth, string filename, string returnMessage)
        {
            this.SendFileAsync(auth, filename, returnMessage, null);
        }

        public void SendFileAsync(string auth, string filename, string returnMessage, object userState)
        {
            if ((this.SendFileOperationCompleted == null))
            {
                this.SendFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendFileOperationCompleted);
            }
            this.InvokeAsync("SendFile", new object[] {
                        auth,
                        filename,
                        returnMessage}, this.SendFileOperationCompleted, userState);
        }

        private void OnSendFileOperationCompleted(object arg)
        {
            if ((this.SendFileCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendFileCompleted(this, new SendFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/FileSent", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool FileSent(string auth, string[] chunkFiles, ref string returnMessage)
        {
            object[] results = this.Invoke("FileSent", new object[] {
                        auth,
                        chunkFiles,
                        returnMessage});
            returnMessage = ((string)(results[1]));
            return ((bool)(results[0]));
        }

        public System.IAsyncResult BeginFileSent(string auth, string[] chunkFiles, string returnMessage, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("FileSent", new object[] {
                        auth,
                        chunkFiles,
                        returnMessage}, callback, asyncState);
        }

        public bool EndFileSent(System.IAsyncResult asyncResult, out string returnMessage)
        {
            object[] results = this.EndInvoke(asyncResult);
            returnMessage = ((string)(results[1]));
            return ((bool)(results[0]));
        }

        public void FileSentAsync(string auth, string[] chunkFiles, string returnMessage)
        {
            this.FileSentAsync(auth, chunkFiles, returnMessage, null);
        }

        public void FileSentAsync(string auth, string[] chunkFiles, string returnMessage, object userState)
        {
            if ((this.FileSentOperationCompleted == null))
            {
                this.FileSentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnFileSentOperationCompleted);
            }
            this.InvokeAsync("FileSent", new object[] {
                        auth,
                        chunkFiles,
                        returnMessage}, this.FileSentOperationCompleted, userState);
        }

        private void OnFileSentOperationCompleted(object arg)
        {
            if ((this.FileSentCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.FileSentCompleted(this, new FileSentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/ReceiveFile", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ReceiveFile(string auth, string filename, string base64Data, ref string returnMessage)
        {
            object[] results = this.Invoke("ReceiveFile", new object[] {
                        auth,
                        filename,
                        base64Data,
                        returnMessage});
            returnMessage = ((string)(results[1]));
            return ((int)(results[0]));
        }

        public System.IAsyncResult BeginReceiveFile(string auth, string filename, string base64Data, string returnMessage, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("ReceiveFile", new object[] {
                        auth,
                        filename,
                        base64Data,
                        returnMessage}, callback, asyncState);
        }

        public int EndReceiveFile(System.IAsyncResult asyncResult, out string returnMessage)
        {
            object[] results = this.EndInvoke(asyncResult);
            returnMessage = ((string)(results[1]));
            return ((int)(results[0]));
        }

        public void ReceiveFileAsync(string auth, string filename, string base64Data, string returnMessage)
        {
            this.ReceiveFileAsync(auth, filename, base64Data, returnMessage, null);
        }

        public void ReceiveFileAsync(string auth, string filename, string base64Data, string returnMessage, object userState)
        {
            if ((this.ReceiveFileOperationCompleted == null))
            {
                this.ReceiveFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReceiveFileOperationCompleted);
            }
            this.InvokeAsync("ReceiveFile", new object[] {
                        auth,
                        filename,
                        base64Data,
                        returnMessage}, this.ReceiveFileOperationCompleted, userState);
        }

        private void OnReceiveFileOperationCompleted(object arg)
        {
            if ((this.ReceiveFileCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReceiveFileCompleted(this, new ReceiveFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/JoinFiles", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool JoinFiles(string auth, string assembledFileName, string[] chunkFiles, ref string returnMessage)
        {
            object[] results = this.Invoke("JoinFiles", new object[] {
                        auth,
                        assembledFileName,
                        chunkFiles,
                        returnMessage});
            returnMessage = ((string)(results[1]));
            return ((bool)(results[0]));
        }

        public System.IAsyncResult BeginJoinFiles(string auth, string assembledFileName, string[] chunkFiles, string returnMessage, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("JoinFiles", new object[] {
                        auth,
                        assembledFileName,
                        chunkFiles,
                        returnMessage}, callback, asyncState);
        }

        public bool EndJoinFiles(System.IAsyncResult asyncResult, out string returnMessage)
        {
            object[] results = this.EndInvoke(asyncResult);
            returnMessage = ((string)(results[1]));
            return ((bool)(results[0]));
        }

        public void JoinFilesAsync(string auth, string assembledFileName, string[] chunkFiles, string returnMessage)
        {
            this.JoinFilesAsync(auth, assembledFileName, chunkFiles, returnMessage, null);
        }

        public void JoinFilesAsync(string auth, string assembledFileName, string[] chunkFiles, string returnMessage, object userState)
        {
            if ((this.JoinFilesOperationCompleted == null))
            {
                this.JoinFilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnJoinFilesOperationCompleted);
            }
            this.InvokeAsync("JoinFiles", new object[] {
                        auth,
                        assembledFileName,
                        chunkFiles,
                        returnMessage}, this.JoinFilesOperationCompleted, userState);
        }

        private void OnJoinFilesOperationCompleted(object arg)
        {
            if ((this.JoinFilesCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.JoinFilesCompleted(this, new JoinFilesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/MoveFile", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool MoveFile(string auth, string fileName, string folderName, ref string returnMessage)
        {
            object[] results = this.Invoke("MoveFile", new object[] {
                        auth,
                        fileName,
                        folderName,
                        returnMessage});
            returnMessage = ((string)(results[1]));
            return ((bool)(results[0]));
        }

        public System.IAsyncResult BeginMoveFile(string auth, string fileName, string folderName, string returnMessage, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("MoveFile", new object[] {
                        auth,
                        fileName,
                        folderName,
                        returnMessage}, callback, asyncState);
        }

        public bool EndMoveFile(System.IAsyncResult asyncResult, out string returnMessage)
        {
            object[] results = this.EndInvoke(asyncResult);
            returnMessage = ((string)(results[1]));
            return ((bool)(results[0]));
        }

        public void MoveFileAsync(string auth, string fileName, string folderName, string returnMessage)
        {
            this.MoveFileAsync(auth, fileName, folderName, returnMessage, null);
        }

        public void MoveFileAsync(string auth, string fileName, string folderName, string returnMessage, object userState)
        {
            if ((this.MoveFileOperationCompleted == null))
            {
                this.MoveFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMoveFileOperationCompleted);
            }
            this.InvokeAsync("MoveFile", new object[] {
                        auth,
                        fileName,
                        folderName,
                        returnMessage}, this.MoveFileOperationCompleted, userState);
        }

        private void OnMoveFileOperationCompleted(object arg)
        {
            if ((this.MoveFileCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.MoveFileCompleted(this, new MoveFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/GetJobName", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetJobName()
        {
            object[] results = this.Invoke("GetJobName", new object[0]);
            return ((string)(results[0]));
        }

        public System.IAsyncResult BeginGetJobName(System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("GetJobName", new object[0], callback, asyncState);
        }

        public string EndGetJobName(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        public void GetJobNameAsync()
        {
            this.GetJobNameAsync(null);
        }

        public void GetJobNameAsync(object userState)
        {
            if ((this.GetJobNameOperationCompleted == null))
            {
                this.GetJobNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetJobNameOperationCompleted);
            }
            this.InvokeAsync("GetJobName", new object[0], this.GetJobNameOperationCompleted, userState);
        }

        private void OnGetJobNameOperationCompleted(object arg)
        {
            if ((this.GetJobNameCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetJobNameCompleted(this, new GetJobNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/UpdateOrCreateClientID", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int UpdateOrCreateClientID(string auth, string companyName, string licenseNumber, string machineName, string IP, eMajorFlavour applicationMajor, eMinorFlavour applicationMinor, string applicationVersion, string coreVersion)
        {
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

        public System.IAsyncResult BeginUpdateOrCreateClientID(string auth, string companyName, string licenseNumber, string machineName, string IP, eMajorFlavour applicationMajor, eMinorFlavour applicationMinor, string applicationVersion, string coreVersion, System.AsyncCallback callback, object asyncState)
        {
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

        public int EndUpdateOrCreateClientID(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }

        public void UpdateOrCreateClientIDAsync(string auth, string companyName, string licenseNumber, string machineName, string IP, eMajorFlavour applicationMajor, eMinorFlavour applicationMinor, string applicationVersion, string coreVersion)
        {
            this.UpdateOrCreateClientIDAsync(auth, companyName, licenseNumber, machineName, IP, applicationMajor, applicationMinor, applicationVersion, coreVersion, null);
        }

        public void UpdateOrCreateClientIDAsync(string auth, string companyName, string licenseNumber, string machineName, string IP, eMajorFlavour applicationMajor, eMinorFlavour applicationMinor, string applicationVersion, string coreVersion, object userState)
        {
            if ((this.UpdateOrCreateClientIDOperationCompleted == null))
            {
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

        private void OnUpdateOrCreateClientIDOperationCompleted(object arg)
        {
            if ((this.UpdateOrCreateClientIDCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateOrCreateClientIDCompleted(this, new UpdateOrCreateClientIDCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/CheckDatabaseState", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CheckDatabaseState(string auth)
        {
            object[] results = this.Invoke("CheckDatabaseState", new object[] {
                        auth});
            return ((bool)(results[0]));
        }

        public System.IAsyncResult BeginCheckDatabaseState(string auth, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("CheckDatabaseState", new object[] {
                        auth}, callback, asyncState);
        }

        public bool EndCheckDatabaseState(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }

        public void CheckDatabaseStateAsync(string auth)
        {
            this.CheckDatabaseStateAsync(auth, null);
        }

        public void CheckDatabaseStateAsync(string auth, object userState)
        {
            if ((this.CheckDatabaseStateOperationCompleted == null))
            {
                this.CheckDatabaseStateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCheckDatabaseStateOperationCompleted);
            }
            this.InvokeAsync("CheckDatabaseState", new object[] {
                        auth}, this.CheckDatabaseStateOperationCompleted, userState);
        }

        private void OnCheckDatabaseStateOperationCompleted(object arg)
        {
            if ((this.CheckDatabaseStateCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CheckDatabaseStateCompleted(this, new CheckDatabaseStateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/PrepareJob", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int PrepareJob(string auth, int clientID, string serverFolder, string key, string jobName, string clientJobName, string clientIP, string clientMachineName, ref string resultMessage)
        {
            object[] results = this.Invoke("PrepareJob", new object[] {
                        auth,
                        clientID,
                        serverFolder,
                        key,
                        jobName,
                        clientJobName,
                        clientIP,
                        clientMachineName,
                        resultMessage});
            resultMessage = ((string)(results[1]));
            return ((int)(results[0]));
        }

        public System.IAsyncResult BeginPrepareJob(string auth, int clientID, string serverFolder, string key, string jobName, string clientJobName, string clientIP, string clientMachineName, string resultMessage, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("PrepareJob", new object[] {
                        auth,
                        clientID,
                        serverFolder,
                        key,
                        jobName,
                        clientJobName,
                        clientIP,
                        clientMachineName,
                        resultMessage}, callback, asyncState);
        }

        public int EndPrepareJob(System.IAsyncResult asyncResult, out string resultMessage)
        {
            object[] results = this.EndInvoke(asyncResult);
            resultMessage = ((string)(results[1]));
            return ((int)(results[0]));
        }

        public void PrepareJobAsync(string auth, int clientID, string serverFolder, string key, string jobName, string clientJobName, string clientIP, string clientMachineName, string resultMessage)
        {
            this.PrepareJobAsync(auth, clientID, serverFolder, key, jobName, clientJobName, clientIP, clientMachineName, resultMessage, null);
        }

        public void PrepareJobAsync(string auth, int clientID, string serverFolder, string key, string jobName, string clientJobName, string clientIP, string clientMachineName, string resultMessage, object userState)
        {
            if ((this.PrepareJobOperationCompleted == null))
            {
                this.PrepareJobOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPrepareJobOperationCompleted);
            }
            this.InvokeAsync("PrepareJob", new object[] {
                        auth,
                        clientID,
                        serverFolder,
                        key,
                        jobName,
                        clientJobName,
                        clientIP,
                        clientMachineName,
                        resultMessage}, this.PrepareJobOperationCompleted, userState);
        }

        private void OnPrepareJobOperationCompleted(object arg)
        {
            if ((this.PrepareJobCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PrepareJobCompleted(this, new PrepareJobCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/AboutToSend", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int AboutToSend(string auth, int jobid, string filename, string checksum, bool isDatabase)
        {
            object[] results = this.Invoke("AboutToSend", new object[] {
                        auth,
                        jobid,
                        filename,
                        checksum,
                        isDatabase});
            return ((int)(results[0]));
        }

        public System.IAsyncResult BeginAboutToSend(string auth, int jobid, string filename, string checksum, bool isDatabase, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("AboutToSend", new object[] {
                        auth,
                        jobid,
                        filename,
                        checksum,
                        isDatabase}, callback, asyncState);
        }

        public int EndAboutToSend(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }

        public void AboutToSendAsync(string auth, int jobid, string filename, string checksum, bool isDatabase)
        {
            this.AboutToSendAsync(auth, jobid, filename, checksum, isDatabase, null);
        }

        public void AboutToSendAsync(string auth, int jobid, string filename, string checksum, bool isDatabase, object userState)
        {
            if ((this.AboutToSendOperationCompleted == null))
            {
                this.AboutToSendOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAboutToSendOperationCompleted);
            }
            this.InvokeAsync("AboutToSend", new object[] {
                        auth,
                        jobid,
                        filename,
                        checksum,
                        isDatabase}, this.AboutToSendOperationCompleted, userState);
        }

        private void OnAboutToSendOperationCompleted(object arg)
        {
            if ((this.AboutToSendCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AboutToSendCompleted(this, new AboutToSendCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/MarkFileAsComplete", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void MarkFileAsComplete(string auth, int ServerBackupJobItemID)
        {
            this.Invoke("MarkFileAsComplete", new object[] {
                        auth,
                        ServerBackupJobItemID});
        }

        public System.IAsyncResult BeginMarkFileAsComplete(string auth, int ServerBackupJobItemID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("MarkFileAsComplete", new object[] {
                        auth,
                        ServerBackupJobItemID}, callback, asyncState);
        }

        public void EndMarkFileAsComplete(System.IAsyncResult asyncResult)
        {
            this.EndInvoke(asyncResult);
        }

        public void MarkFileAsCompleteAsync(string auth, int ServerBackupJobItemID)
        {
            this.MarkFileAsCompleteAsync(auth, ServerBackupJobItemID, null);
        }

        public void MarkFileAsCompleteAsync(string auth, int ServerBackupJobItemID, object userState)
        {
            if ((this.MarkFileAsCompleteOperationCompleted == null))
            {
                this.MarkFileAsCompleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMarkFileAsCompleteOperationCompleted);
            }
            this.InvokeAsync("MarkFileAsComplete", new object[] {
                        auth,
                        ServerBackupJobItemID}, this.MarkFileAsCompleteOperationCompleted, userState);
        }

        private void OnMarkFileAsCompleteOperationCompleted(object arg)
        {
            if ((this.MarkFileAsCompleteCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.MarkFileAsCompleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/MarkAsComplete", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void MarkAsComplete(string auth, int ClientID, string jobName)
        {
            this.Invoke("MarkAsComplete", new object[] {
                        auth,
                        ClientID,
                        jobName});
        }

        public System.IAsyncResult BeginMarkAsComplete(string auth, int ClientID, string jobName, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("MarkAsComplete", new object[] {
                        auth,
                        ClientID,
                        jobName}, callback, asyncState);
        }

        public void EndMarkAsComplete(System.IAsyncResult asyncResult)
        {
            this.EndInvoke(asyncResult);
        }

        public void MarkAsCompleteAsync(string auth, int ClientID, string jobName)
        {
            this.MarkAsCompleteAsync(auth, ClientID, jobName, null);
        }

        public void MarkAsCompleteAsync(string auth, int ClientID, string jobName, object userState)
        {
            if ((this.MarkAsCompleteOperationCompleted == null))
            {
                this.MarkAsCompleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMarkAsCompleteOperationCompleted);
            }
            this.InvokeAsync("MarkAsComplete", new object[] {
                        auth,
                        ClientID,
                        jobName}, this.MarkAsCompleteOperationCompleted, userState);
        }

        private void OnMarkAsCompleteOperationCompleted(object arg)
        {
            if ((this.MarkAsCompleteCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.MarkAsCompleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/ChkForExistingFile", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ChkForExistingFile(string auth, int jobID, string filename, string checksum, bool isDatabase)
        {
            object[] results = this.Invoke("ChkForExistingFile", new object[] {
                        auth,
                        jobID,
                        filename,
                        checksum,
                        isDatabase});
            return ((int)(results[0]));
        }

        public System.IAsyncResult BeginChkForExistingFile(string auth, int jobID, string filename, string checksum, bool isDatabase, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("ChkForExistingFile", new object[] {
                        auth,
                        jobID,
                        filename,
                        checksum,
                        isDatabase}, callback, asyncState);
        }

        public int EndChkForExistingFile(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }

        public void ChkForExistingFileAsync(string auth, int jobID, string filename, string checksum, bool isDatabase)
        {
            this.ChkForExistingFileAsync(auth, jobID, filename, checksum, isDatabase, null);
        }

        public void ChkForExistingFileAsync(string auth, int jobID, string filename, string checksum, bool isDatabase, object userState)
        {
            if ((this.ChkForExistingFileOperationCompleted == null))
            {
                this.ChkForExistingFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnChkForExistingFileOperationCompleted);
            }
            this.InvokeAsync("ChkForExistingFile", new object[] {
                        auth,
                        jobID,
                        filename,
                        checksum,
                        isDatabase}, this.ChkForExistingFileOperationCompleted, userState);
        }

        private void OnChkForExistingFileOperationCompleted(object arg)
        {
            if ((this.ChkForExistingFileCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ChkForExistingFileCompleted(this, new ChkForExistingFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/DeleteFile", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DeleteFile(string auth, int serverBackupJobItemID)
        {
            object[] results = this.Invoke("DeleteFile", new object[] {
                        auth,
                        serverBackupJobItemID});
            return ((bool)(results[0]));
        }

        public System.IAsyncResult BeginDeleteFile(string auth, int serverBackupJobItemID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("DeleteFile", new object[] {
                        auth,
                        serverBackupJobItemID}, callback, asyncState);
        }

        public bool EndDeleteFile(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }

        public void DeleteFileAsync(string auth, int serverBackupJobItemID)
        {
            this.DeleteFileAsync(auth, serverBackupJobItemID, null);
        }

        public void DeleteFileAsync(string auth, int serverBackupJobItemID, object userState)
        {
            if ((this.DeleteFileOperationCompleted == null))
            {
                this.DeleteFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteFileOperationCompleted);
            }
            this.InvokeAsync("DeleteFile", new object[] {
                        auth,
                        serverBackupJobItemID}, this.DeleteFileOperationCompleted, userState);
        }

        private void OnDeleteFileOperationCompleted(object arg)
        {
            if ((this.DeleteFileCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteFileCompleted(this, new DeleteFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/GetListOfJobs", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerBackupJobContainer[] GetListOfJobs(string auth, int GarroraCustomerID)
        {
            object[] results = this.Invoke("GetListOfJobs", new object[] {
                        auth,
                        GarroraCustomerID});
            return ((ServerBackupJobContainer[])(results[0]));
        }

        public System.IAsyncResult BeginGetListOfJobs(string auth, int GarroraCustomerID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("GetListOfJobs", new object[] {
                        auth,
                        GarroraCustomerID}, callback, asyncState);
        }

        public ServerBackupJobContainer[] EndGetListOfJobs(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerBackupJobContainer[])(results[0]));
        }

        public void GetListOfJobsAsync(string auth, int GarroraCustomerID)
        {
            this.GetListOfJobsAsync(auth, GarroraCustomerID, null);
        }

        public void GetListOfJobsAsync(string auth, int GarroraCustomerID, object userState)
        {
            if ((this.GetListOfJobsOperationCompleted == null))
            {
                this.GetListOfJobsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetListOfJobsOperationCompleted);
            }
            this.InvokeAsync("GetListOfJobs", new object[] {
                        auth,
                        GarroraCustomerID}, this.GetListOfJobsOperationCompleted, userState);
        }

        private void OnGetListOfJobsOperationCompleted(object arg)
        {
            if ((this.GetListOfJobsCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetListOfJobsCompleted(this, new GetListOfJobsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/GetListOfJobItems", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerBackupJobItemContainer[] GetListOfJobItems(string auth, int serverBackupJobID)
        {
            object[] results = this.Invoke("GetListOfJobItems", new object[] {
                        auth,
                        serverBackupJobID});
            return ((ServerBackupJobItemContainer[])(results[0]));
        }

        public System.IAsyncResult BeginGetListOfJobItems(string auth, int serverBackupJobID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("GetListOfJobItems", new object[] {
                        auth,
                        serverBackupJobID}, callback, asyncState);
        }

        public ServerBackupJobItemContainer[] EndGetListOfJobItems(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((ServerBackupJobItemContainer[])(results[0]));
        }

        public void GetListOfJobItemsAsync(string auth, int serverBackupJobID)
        {
            this.GetListOfJobItemsAsync(auth, serverBackupJobID, null);
        }

        public void GetListOfJobItemsAsync(string auth, int serverBackupJobID, object userState)
        {
            if ((this.GetListOfJobItemsOperationCompleted == null))
            {
                this.GetListOfJobItemsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetListOfJobItemsOperationCompleted);
            }
            this.InvokeAsync("GetListOfJobItems", new object[] {
                        auth,
                        serverBackupJobID}, this.GetListOfJobItemsOperationCompleted, userState);
        }

        private void OnGetListOfJobItemsOperationCompleted(object arg)
        {
            if ((this.GetListOfJobItemsCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetListOfJobItemsCompleted(this, new GetListOfJobItemsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/GetFileName", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetFileName(string auth, int serverBackupJobItemID)
        {
            object[] results = this.Invoke("GetFileName", new object[] {
                        auth,
                        serverBackupJobItemID});
            return ((string)(results[0]));
        }

        public System.IAsyncResult BeginGetFileName(string auth, int serverBackupJobItemID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("GetFileName", new object[] {
                        auth,
                        serverBackupJobItemID}, callback, asyncState);
        }

        public string EndGetFileName(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        public void GetFileNameAsync(string auth, int serverBackupJobItemID)
        {
            this.GetFileNameAsync(auth, serverBackupJobItemID, null);
        }

        public void GetFileNameAsync(string auth, int serverBackupJobItemID, object userState)
        {
            if ((this.GetFileNameOperationCompleted == null))
            {
                this.GetFileNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetFileNameOperationCompleted);
            }
            this.InvokeAsync("GetFileName", new object[] {
                        auth,
                        serverBackupJobItemID}, this.GetFileNameOperationCompleted, userState);
        }

        private void OnGetFileNameOperationCompleted(object arg)
        {
            if ((this.GetFileNameCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetFileNameCompleted(this, new GetFileNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/DoesFileExist", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DoesFileExist(string auth, int serverBackupJobItemID)
        {
            object[] results = this.Invoke("DoesFileExist", new object[] {
                        auth,
                        serverBackupJobItemID});
            return ((bool)(results[0]));
        }

        public System.IAsyncResult BeginDoesFileExist(string auth, int serverBackupJobItemID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("DoesFileExist", new object[] {
                        auth,
                        serverBackupJobItemID}, callback, asyncState);
        }

        public bool EndDoesFileExist(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }

        public void DoesFileExistAsync(string auth, int serverBackupJobItemID)
        {
            this.DoesFileExistAsync(auth, serverBackupJobItemID, null);
        }

        public void DoesFileExistAsync(string auth, int serverBackupJobItemID, object userState)
        {
            if ((this.DoesFileExistOperationCompleted == null))
            {
                this.DoesFileExistOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDoesFileExistOperationCompleted);
            }
            this.InvokeAsync("DoesFileExist", new object[] {
                        auth,
                        serverBackupJobItemID}, this.DoesFileExistOperationCompleted, userState);
        }

        private void OnDoesFileExistOperationCompleted(object arg)
        {
            if ((this.DoesFileExistCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DoesFileExistCompleted(this, new DoesFileExistCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/GetCode", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetCode(string auth, int clientID, int jobID)
        {
            object[] results = this.Invoke("GetCode", new object[] {
                        auth,
                        clientID,
                        jobID});
            return ((string)(results[0]));
        }

        public System.IAsyncResult BeginGetCode(string auth, int clientID, int jobID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("GetCode", new object[] {
                        auth,
                        clientID,
                        jobID}, callback, asyncState);
        }

        public string EndGetCode(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        public void GetCodeAsync(string auth, int clientID, int jobID)
        {
            this.GetCodeAsync(auth, clientID, jobID, null);
        }

        public void GetCodeAsync(string auth, int clientID, int jobID, object userState)
        {
            if ((this.GetCodeOperationCompleted == null))
            {
                this.GetCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetCodeOperationCompleted);
            }
            this.InvokeAsync("GetCode", new object[] {
                        auth,
                        clientID,
                        jobID}, this.GetCodeOperationCompleted, userState);
        }

        private void OnGetCodeOperationCompleted(object arg)
        {
            if ((this.GetCodeCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetCodeCompleted(this, new GetCodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/DeleteBackupFiles", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DeleteBackupFiles(string auth, string serverFolder, string licenseNumber, bool chkFolders)
        {
            this.Invoke("DeleteBackupFiles", new object[] {
                        auth,
                        serverFolder,
                        licenseNumber,
                        chkFolders});
        }

        public System.IAsyncResult BeginDeleteBackupFiles(string auth, string serverFolder, string licenseNumber, bool chkFolders, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("DeleteBackupFiles", new object[] {
                        auth,
                        serverFolder,
                        licenseNumber,
                        chkFolders}, callback, asyncState);
        }

        public void EndDeleteBackupFiles(System.IAsyncResult asyncResult)
        {
            this.EndInvoke(asyncResult);
        }

        public void DeleteBackupFilesAsync(string auth, string serverFolder, string licenseNumber, bool chkFolders)
        {
            this.DeleteBackupFilesAsync(auth, serverFolder, licenseNumber, chkFolders, null);
        }

        public void DeleteBackupFilesAsync(string auth, string serverFolder, string licenseNumber, bool chkFolders, object userState)
        {
            if ((this.DeleteBackupFilesOperationCompleted == null))
            {
                this.DeleteBackupFilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteBackupFilesOperationCompleted);
            }
            this.InvokeAsync("DeleteBackupFiles", new object[] {
                        auth,
                        serverFolder,
                        licenseNumber,
                        chkFolders}, this.DeleteBackupFilesOperationCompleted, userState);
        }

        private void OnDeleteBackupFilesOperationCompleted(object arg)
        {
            if ((this.DeleteBackupFilesCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteBackupFilesCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/CanBackup", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CanBackup(string auth, int clientID)
        {
            object[] results = this.Invoke("CanBackup", new object[] {
                        auth,
                        clientID});
            return ((bool)(results[0]));
        }

        public System.IAsyncResult BeginCanBackup(string auth, int clientID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("CanBackup", new object[] {
                        auth,
                        clientID}, callback, asyncState);
        }

        public bool EndCanBackup(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }

        public void CanBackupAsync(string auth, int clientID)
        {
            this.CanBackupAsync(auth, clientID, null);
        }

        public void CanBackupAsync(string auth, int clientID, object userState)
        {
            if ((this.CanBackupOperationCompleted == null))
            {
                this.CanBackupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCanBackupOperationCompleted);
            }
            this.InvokeAsync("CanBackup", new object[] {
                        auth,
                        clientID}, this.CanBackupOperationCompleted, userState);
        }

        private void OnCanBackupOperationCompleted(object arg)
        {
            if ((this.CanBackupCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CanBackupCompleted(this, new CanBackupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/GetBackupASAP", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool GetBackupASAP(string auth, int clientID)
        {
            object[] results = this.Invoke("GetBackupASAP", new object[] {
                        auth,
                        clientID});
            return ((bool)(results[0]));
        }

        public System.IAsyncResult BeginGetBackupASAP(string auth, int clientID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("GetBackupASAP", new object[] {
                        auth,
                        clientID}, callback, asyncState);
        }

        public bool EndGetBackupASAP(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }

        public void GetBackupASAPAsync(string auth, int clientID)
        {
            this.GetBackupASAPAsync(auth, clientID, null);
        }

        public void GetBackupASAPAsync(string auth, int clientID, object userState)
        {
            if ((this.GetBackupASAPOperationCompleted == null))
            {
                this.GetBackupASAPOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetBackupASAPOperationCompleted);
            }
            this.InvokeAsync("GetBackupASAP", new object[] {
                        auth,
                        clientID}, this.GetBackupASAPOperationCompleted, userState);
        }

        private void OnGetBackupASAPOperationCompleted(object arg)
        {
            if ((this.GetBackupASAPCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetBackupASAPCompleted(this, new GetBackupASAPCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/SetBackupASAP", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SetBackupASAP(string auth, int clientID, bool ASAP)
        {
            this.Invoke("SetBackupASAP", new object[] {
                        auth,
                        clientID,
                        ASAP});
        }

        public System.IAsyncResult BeginSetBackupASAP(string auth, int clientID, bool ASAP, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("SetBackupASAP", new object[] {
                        auth,
                        clientID,
                        ASAP}, callback, asyncState);
        }

        public void EndSetBackupASAP(System.IAsyncResult asyncResult)
        {
            this.EndInvoke(asyncResult);
        }

        public void SetBackupASAPAsync(string auth, int clientID, bool ASAP)
        {
            this.SetBackupASAPAsync(auth, clientID, ASAP, null);
        }

        public void SetBackupASAPAsync(string auth, int clientID, bool ASAP, object userState)
        {
            if ((this.SetBackupASAPOperationCompleted == null))
            {
                this.SetBackupASAPOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetBackupASAPOperationCompleted);
            }
            this.InvokeAsync("SetBackupASAP", new object[] {
                        auth,
                        clientID,
                        ASAP}, this.SetBackupASAPOperationCompleted, userState);
        }

        private void OnSetBackupASAPOperationCompleted(object arg)
        {
            if ((this.SetBackupASAPCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SetBackupASAPCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/GetLastBackupDate", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.DateTime GetLastBackupDate(string auth, int clientID)
        {
            object[] results = this.Invoke("GetLastBackupDate", new object[] {
                        auth,
                        clientID});
            return ((System.DateTime)(results[0]));
        }

        public System.IAsyncResult BeginGetLastBackupDate(string auth, int clientID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("GetLastBackupDate", new object[] {
                        auth,
                        clientID}, callback, asyncState);
        }

        public System.DateTime EndGetLastBackupDate(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.DateTime)(results[0]));
        }

        public void GetLastBackupDateAsync(string auth, int clientID)
        {
            this.GetLastBackupDateAsync(auth, clientID, null);
        }

        public void GetLastBackupDateAsync(string auth, int clientID, object userState)
        {
            if ((this.GetLastBackupDateOperationCompleted == null))
            {
                this.GetLastBackupDateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLastBackupDateOperationCompleted);
            }
            this.InvokeAsync("GetLastBackupDate", new object[] {
                        auth,
                        clientID}, this.GetLastBackupDateOperationCompleted, userState);
        }

        private void OnGetLastBackupDateOperationCompleted(object arg)
        {
            if ((this.GetLastBackupDateCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLastBackupDateCompleted(this, new GetLastBackupDateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/GetNextBackupDueDate", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.DateTime GetNextBackupDueDate(string auth, int clientID)
        {
            object[] results = this.Invoke("GetNextBackupDueDate", new object[] {
                        auth,
                        clientID});
            return ((System.DateTime)(results[0]));
        }

        public System.IAsyncResult BeginGetNextBackupDueDate(string auth, int clientID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("GetNextBackupDueDate", new object[] {
                        auth,
                        clientID}, callback, asyncState);
        }

        public System.DateTime EndGetNextBackupDueDate(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.DateTime)(results[0]));
        }

        public void GetNextBackupDueDateAsync(string auth, int clientID)
        {
            this.GetNextBackupDueDateAsync(auth, clientID, null);
        }

        public void GetNextBackupDueDateAsync(string auth, int clientID, object userState)
        {
            if ((this.GetNextBackupDueDateOperationCompleted == null))
            {
                this.GetNextBackupDueDateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetNextBackupDueDateOperationCompleted);
            }
            this.InvokeAsync("GetNextBackupDueDate", new object[] {
                        auth,
                        clientID}, this.GetNextBackupDueDateOperationCompleted, userState);
        }

        private void OnGetNextBackupDueDateOperationCompleted(object arg)
        {
            if ((this.GetNextBackupDueDateCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetNextBackupDueDateCompleted(this, new GetNextBackupDueDateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://backup-transfer.example/SetNextBackupDueDate", RequestNamespace = "http://backup-transfer.example/", ResponseNamespace = "http://backup-transfer.example/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SetNextBackupDueDate(string auth, int clientID, System.DateTime nextDate)
        {
            this.Invoke("SetNextBackupDueDate", new object[] {
                        auth,
                        clientID,
                        nextDate});
        }

        public System.IAsyncResult BeginSetNextBackupDueDate(string auth, int clientID, System.DateTime nextDate, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("SetNextBackupDueDate", new object[] {
                        auth,
                        clientID,
                        nextDate}, callback, asyncState);
        }

        public void EndSetNextBackupDueDate(System.IAsyncResult asyncResult)
        {
            this.EndInvoke(asyncResult);
        }

        public void SetNextBackupDueDateAsync(string auth, int clientID, System.DateTime nextDate)
        {
            this.SetNextBackupDueDateAsync(auth, clientID, nextDate, null);
        }

        public void SetNextBackupDueDateAsync(string auth, int clientID, System.DateTime nextDate, object userState)
        {
            if ((this.SetNextBackupDueDateOperationCompleted == null))
            {
                this.SetNextBackupDueDateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetNextBackupDueDateOperationCompleted);
            }
            this.InvokeAsync("SetNextBackupDueDate", new object[] {
                        auth,
                        clientID,
                        nextDate}, this.SetNextBackupDueDateOperationCompleted, userState);
        }

        private void OnSetNextBackupDueDateOperationCompleted(object arg)
        {
            if ((this.SetNextBackupDueDateCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SetNextBackupDueDateCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        public new void CancelAsync(object userState)
        {
            base.CancelAsync(userState);
        }
    }
}
