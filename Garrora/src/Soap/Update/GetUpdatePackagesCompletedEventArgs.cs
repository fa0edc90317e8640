namespace Garrora.Soap.Update
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public partial class GetUpdatePackagesCompletedEventArgs : AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetUpdatePackagesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public SimpleProxyListWrapperOfTUpdatePackage_ProxyTUpdatePackage Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((SimpleProxyListWrapperOfTUpdatePackage_ProxyTUpdatePackage)(this.results[0]));
            }
        }
    }
}
