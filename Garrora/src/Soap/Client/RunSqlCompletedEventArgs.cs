namespace Garrora.Soap.Client
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;

    [GeneratedCode("wsdl", "4.0.30319.17929")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public partial class RunSqlCompletedEventArgs : AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal RunSqlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public System.Data.DataSet Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Data.DataSet)(this.results[0]));
            }
        }
    }
}
