using System.Collections.Generic;
using System.Linq;
using Garrora;
using Garrora.Data;

namespace Garrora
{
    public partial class Settings
    {
        public class Performance
        {
            /// <summary>
            /// Allowed month ranges for "show all". Its maximum of 24 caps ShowAll_LastXMonths,
            /// while the minimum accepted there is 1, not 3.
            /// </summary>
            public static List<int> ShowAll_LastXMonths_Options = new List<int>() { 3, 6, 12, 18, 24 };
            /// <summary>
            /// Determines whether the dataGridView will always be populated with data, or only populated when the visual timer is invoked.
            /// The idea is that if you change tabs 100 times, and click 100 menu buttons, the master SQL will only be repopulated the 100 menu button clicks
            /// </summary>
            public static bool RetainListsBetweenTabChanges
            {
                get
                {
                    // The key carries a "2" suffix, so values saved under the earlier key name are
                    // ignored and everyone starts from false.
                    return TGlobalSetting.Read("PERFORMANCE", "RetainListsBetweenTabChanges2", false);
                }
                set
                {
                    TGlobalSetting.Write("PERFORMANCE", "RetainListsBetweenTabChanges2", value);
                }
            }
            public static int ShowAll_LastXMonths
            {
                get
                {
                    // Out-of-range stored values are corrected and written back on read. For
                    // example, 36 becomes 24, and 0 or a negative value becomes 1. Values inside
                    // 1..24 that are not in the options list, such as 5, pass through unchanged.
                    int iRetVal = TGlobalSetting.Read("PERFORMANCE", "ShowAll_LastXMonths", 12);
                    if (iRetVal > ShowAll_LastXMonths_Options.Max())
                    {
                        ShowAll_LastXMonths = ShowAll_LastXMonths_Options.Max();
                        return ShowAll_LastXMonths_Options.Max();
                    }
                    else if (iRetVal < 1)
                    {
                        ShowAll_LastXMonths = 1;
                        return 1;
                    }
                    else
                    {
                        return iRetVal;
                    }
                }
                set
                {
                    TGlobalSetting.Write("PERFORMANCE", "ShowAll_LastXMonths", value);
                }
            }
        }
    }
}
