namespace Garrora.Soap.Update
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public partial class SearchCompaniesCompletedEventArgs : AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SearchCompaniesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public IdNamePair[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((IdNamePair[])(this.results[0]));
            }
        }
    }
}
