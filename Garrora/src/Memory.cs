using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Garrora
{
    /// <summary>
    /// A reading of the memory the process uses, the physical memory free on the machine and the
    /// GDI objects the process holds, taken when it is made (the memory audit writes it out).
    /// </summary>
    public class Memory
    {
        /// <summary>Private bytes of this process, in MB.</summary>
        public long PrivateMemory { get; private set; }
        /// <summary>Physical memory free on the machine, in MB.</summary>
        public long AvailPhysicalMB { get; private set; }
        /// <summary>GDI objects this process holds.</summary>
        public int GDIObjectCount { get; private set; }

        public Memory()
        {
            using (Process process = Process.GetCurrentProcess())
            {
                PrivateMemory = process.PrivateMemorySize64 / 1024 / 1024;
                try
                {
                    GDIObjectCount = GetGuiResources(process.Handle, GR_GDIOBJECTS);
                }
                catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
                {
                    GDIObjectCount = 0;
                }
            }

            try
            {
                MEMORYSTATUSEX status = new MEMORYSTATUSEX();
                status.dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
                if (GlobalMemoryStatusEx(ref status))
                    AvailPhysicalMB = (long)(status.ullAvailPhys / 1024 / 1024);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                // Not Windows: the kernel's own figure (in kB) where it gives one.
                foreach (string line in System.IO.File.ReadAllLines("/proc/meminfo"))
                    if (line.StartsWith("MemAvailable:"))
                        AvailPhysicalMB = long.Parse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) / 1024;
            }
        }

        private const int GR_GDIOBJECTS = 0;

        [DllImport("user32.dll")]
        private static extern int GetGuiResources(IntPtr hProcess, int uiFlags);

        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);
    }
}
