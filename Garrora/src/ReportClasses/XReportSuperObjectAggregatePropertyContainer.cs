using System.ComponentModel.Design;
using Garrora.Data.X;

namespace Garrora.ReportClasses
{
}
