namespace Garrora.Soap.Backup
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [GeneratedCode("wsdl", "4.8.3928.0")]
    public delegate void DeleteOldDatabaseBackupFilesCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
}
