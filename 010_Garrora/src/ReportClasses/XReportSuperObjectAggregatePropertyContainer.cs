using System.ComponentModel.Design;
using Garrora.Collections.Generic;
using Garrora.Data.X;

namespace Garrora.ReportClasses
{
}
