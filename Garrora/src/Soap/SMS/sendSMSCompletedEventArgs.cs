namespace Garrora.Soap.SMS
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;

    [GeneratedCode("wsdl", "2.0.50727.3038")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public partial class sendSMSCompletedEventArgs : AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal sendSMSCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public TSOAPResults Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((TSOAPResults)(this.results[0]));
            }
        }
    }
}
