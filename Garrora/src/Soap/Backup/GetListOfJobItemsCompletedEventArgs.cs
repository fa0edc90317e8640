namespace Garrora.Soap.Backup
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public partial class GetListOfJobItemsCompletedEventArgs : AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetListOfJobItemsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public ServerBackupJobItemContainer[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ServerBackupJobItemContainer[])(this.results[0]));
            }
        }
    }
}
