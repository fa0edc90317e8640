using System;
using System.Diagnostics;

namespace Garrora
{
    /// <summary>
    /// Writes a debug line with the memory the process is using, to follow memory over long
    /// tasks such as syncs and packaging.
    /// </summary>
    public static class MemoryLogger
    {
        public static void MemoryLog(string message)
        {
            long managedKB = GC.GetTotalMemory(false) / 1024;
            long workingSetKB;
            using (Process process = Process.GetCurrentProcess())
            {
                workingSetKB = process.WorkingSet64 / 1024;
            }
            Data.TDebug.Write(Core.eDebugType.Information, string.Format("[memory] {0} (managed {1:N0} KB, working set {2:N0} KB)", message, managedKB, workingSetKB));
        }
    }
}
