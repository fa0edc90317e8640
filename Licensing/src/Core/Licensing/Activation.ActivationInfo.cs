using System;

namespace Core.Licensing
{
    public partial class Activation
    {
        /// <summary>
        /// What a product code says, as DecodeProductCode reads it. CheckSumOkay is false when the
        /// code was not issued by us, and the other fields then mean nothing.
        /// </summary>
        public struct ActivationInfo
        {
            public Core.eMajorFlavour MajorFlavour;
            public Core.eMinorFlavour MinorFlavour;
            public int Licences;
            /// <summary>
            /// The expiry date; DateTime.MinValue when the code carries none.
            /// </summary>
            public DateTime Date;
            public bool PaidFor;
            public bool Demo;
            public bool SecondDemo;
            /// <summary>
            /// -1 when the code carries no minor version.
            /// </summary>
            public int MinorVersion;
            public ActivationFeatures Features;
            public bool CheckSumOkay;
        }

        /// <summary>
        /// The additional features a product code switches on, one flag each.
        /// </summary>
        public struct ActivationFeatures
        {
            public const int COUNT = 8;
            public const int SAGE200 = 0;
            public const int GARRORA_JOBS_DEMO = 7;

            public bool[] Flags;

            public bool Sage200
            {
                get { return Flags != null && Flags[SAGE200]; }
            }

            public bool GarroraJobsDemo
            {
                get { return Flags != null && Flags[GARRORA_JOBS_DEMO]; }
            }
        }
    }
}
