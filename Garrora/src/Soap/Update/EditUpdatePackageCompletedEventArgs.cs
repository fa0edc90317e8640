namespace Garrora.Soap.Update
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public partial class EditUpdatePackageCompletedEventArgs : AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal EditUpdatePackageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public TUpdatePackage_Proxy Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((TUpdatePackage_Proxy)(this.results[0]));
            }
        }
    }
}
