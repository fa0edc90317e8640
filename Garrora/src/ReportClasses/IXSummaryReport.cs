/*
 * Declares an empty marker interface that summary report row types implement.
 */
using System.Windows.Forms;

using System.CodeDom.Compiler;


using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Drawing.Printing;

using Garrora.Data.X;

namespace Garrora.ReportClasses
{
    public interface IXSummaryReport
    {

    }

}
