namespace Garrora.Soap.Update
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public partial class GetUpdatePermissionsCompletedEventArgs : AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetUpdatePermissionsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public SimpleProxyListWrapperOfTUpdatePermission_ProxyTUpdatePermission Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((SimpleProxyListWrapperOfTUpdatePermission_ProxyTUpdatePermission)(this.results[0]));
            }
        }
    }
}
