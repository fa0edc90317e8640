using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Garrora.CertificateBuilder.Core.Designer
{
    /// <summary>
    /// Property grid editor of a folder path: a "..." button that opens a folder picker.
    /// </summary>
    public class FolderPropertyGridFileEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog() { SelectedPath = value as string ?? "" })
            {
                return dlg.ShowDialog() == DialogResult.OK ? dlg.SelectedPath : value;
            }
        }
    }
}
