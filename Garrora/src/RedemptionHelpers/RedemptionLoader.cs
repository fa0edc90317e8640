using System;

namespace Garrora.RedemptionHelpers
{
    /// <summary>
    /// Creates the Redemption objects the program uses (a session, a safe appointment item and a MAPI
    /// table) from the Redemption library found at the configured DLL paths, so the library needs no
    /// registration. In this build the Redemption library is the referenced assembly, so the objects are
    /// created from it directly; the paths and bitness option are kept for a registration-free load.
    /// </summary>
    public static class RedemptionLoader
    {
        public enum eBitnessOption
        {
            useApplicationBitness,
            use32Bit,
            use64Bit
        }

        public static string DllLocation32Bit { get; set; }

        public static string DllLocation64Bit { get; set; }

        public static eBitnessOption BitnessOption { get; set; }

        public static Redemption.RDOSession new_RDOSession()
        {
            return new Redemption.RDOSession();
        }

        public static Redemption.SafeAppointmentItem new_SafeAppointmentItem()
        {
            return new Redemption.SafeAppointmentItem();
        }

        public static Redemption.MAPITable new_MAPITable()
        {
            return new Redemption.MAPITable();
        }
    }
}
