/*
 * Static progress state for a running sync, shared process-wide and read by whatever shows sync
 * progress.
 */
using System;
using Garrora.Search;
using Garrora.Data;
using System.Web;

namespace Garrora.Skynet
{
    public class Status
    {
        public static string LogMessage = "";
        public static Type CurrentType = null;
        public static Int32 Current = 0;
        public static Int32 Total = 0;
        public static Int32 Direction = 0;           // 0 = Unknown status, 1 = inbound, 2 = outbound
    }

}
