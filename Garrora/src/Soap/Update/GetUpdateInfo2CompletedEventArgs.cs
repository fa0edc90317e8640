namespace Garrora.Soap.Update
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public partial class GetUpdateInfo2CompletedEventArgs : AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetUpdateInfo2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public RemoteUpdateQueryResult Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((RemoteUpdateQueryResult)(this.results[0]));
            }
        }
    }
}
