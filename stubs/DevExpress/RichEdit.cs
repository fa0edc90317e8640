// Stand-in for the DevExpress rich text editor control (DevExpress.XtraRichEdit): the vendor
// library can't be had here. A plain WinForms control that holds its document as HTML; its
// plain text is the HTML with the markup taken out.
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DevExpress.XtraRichEdit
{
    public class RichEditControl : Control
    {
        private string _html = "";

        /// <summary>
        /// The document as HTML.
        /// </summary>
        public string HtmlText
        {
            get { return _html; }
            set { _html = value ?? ""; }
        }

        /// <summary>
        /// The document as plain text: the HTML without its tags, entities decoded, with a line
        /// break for each paragraph and break.
        /// </summary>
        public override string Text
        {
            get
            {
                string s = Regex.Replace(_html, @"<\s*(br|/p|/div)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
                s = Regex.Replace(s, "<[^>]*>", "");
                return WebUtility.HtmlDecode(s).TrimEnd('\n');
            }
            set { _html = WebUtility.HtmlEncode(value ?? "").Replace("\n", "<br/>"); }
        }
    }
}
