namespace Garrora.Soap.SMS
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;

    [GeneratedCode("wsdl", "2.0.50727.3038")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public partial class getSMSCompletedEventArgs : AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getSMSCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public TSOAPSMSMessage Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((TSOAPSMSMessage)(this.results[0]));
            }
        }
    }
}
