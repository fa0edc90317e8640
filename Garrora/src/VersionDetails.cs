/*
 * Keeps a fixed register, written in code, that maps each product flavour and release string to
 * the lowest core version that release needs and, for C300 rows, an install code. It also answers
 * questions against that register. The Compatibility getter builds the dictionary once, on first
 * use, by calling add for every row. add rejects a C300 row without a code, and Dictionary.Add
 * rejects a duplicate key, which the getter turns into a developer exception. RequiredCore,
 * GetDetails and CanIRun each build a key with BuildFromParts, look it up, and throw for a release
 * with no row. FoundProductInXmlFile compares a register entry with the Product rows of the local
 * version file and falls back to a second reader on any exception, while
 * GetGarroraVersionFromCoreVersion searches the register in reverse, from a core version to a key.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Garrora
{
    using Core;

    /// <summary>
    /// Holds the compatibility register. It maps a product and release to the core version that
    /// release needs and, for some products, an install code. Callers look entries up with keys
    /// built by BuildFromParts.
    /// </summary>
    public class VersionHistory
    {
        /// <summary>
        /// One register entry: the lowest core version a product release runs on, plus its install
        /// code. ProductHash is null for products that are not listed in productsRequiringHash.
        /// </summary>
        public class VersionDetails
        {
            public string CoreVersion;
            /// <summary>
            /// Install code for the release, kept as the exact string passed to add. The
            /// version-file checks compare it with the Code column using ordinary string equality,
            /// which is case-sensitive, so a difference in letter case on either side stops a
            /// match. Rows added without a fourth argument leave it null.
            /// </summary>
            public string ProductHash;

            /// <summary>
            /// Stores both values as given, with no parsing or checks. A malformed core string only
            /// shows up later, when CanIRun hands it to System.Version and the constructor throws.
            /// </summary>
            public VersionDetails(string coreVersion, string productHash)
            {
                CoreVersion = coreVersion;
                ProductHash = productHash;
            }
        }
        // if the hash is null on any of these its madness
        private static List<eMajorFlavour> productsRequiringHash = new List<eMajorFlavour>() { eMajorFlavour.C300 };

        /// <summary>
        /// Backing store for the register. It stays null until Compatibility is first read. After
        /// that it holds the single dictionary that every lookup in this class uses, because the
        /// field is static and so shared by all callers in the process.
        /// </summary>
        private static Dictionary<string, VersionDetails> _Compatibility;
        public static Dictionary<string, VersionDetails> Compatibility
        {
            get
            {
                // The register is filled only on the first read. Every later read finds the field
                // set and goes straight to the return, so the add calls below run once per
                // process.
                if (_Compatibility == null)
                {
                    // The field is set to the empty dictionary before any row is added because add
                    // writes into _Compatibility directly. If this assignment came after the
                    // calls, the first add would find the field still null and throw
                    // NullReferenceException.
                    _Compatibility = new Dictionary<string, VersionDetails>();
                    try
                    {
                        add(eMajorFlavour.C300, "4.0.0.1", "1.0.0.666", "da1d8885-8fa9-40d1-94bf-0c682f448c57");
                        add(eMajorFlavour.C300, "4.0.0.2", "1.0.0.666", "d583593e-010d-424c-aa33-10ee784823e9");
                        add(eMajorFlavour.C300, "4.0.0.10", "1.0.0.666", "305a2b8a-e008-4ad8-a6c9-f487a7d651f8");
                        add(eMajorFlavour.C320, "4.0.0.1", "1.0.0.666", "18b5873d-0897-49eb-bce9-d67e9f3a6fcf");
                        add(eMajorFlavour.C300, "4.0.0.11", "1.0.0.666", "15486689-3599-4122-aeb2-ff3c540e31fc");
                        add(eMajorFlavour.C300, "4.0.0.12", "1.0.0.666", "e81e3717-39a0-44bc-89ed-a26b2b07964f");

                        add(eMajorFlavour.C300, "4.0.0.13", "1.0.0.700", "5c2a099c-5cd4-478d-82bd-94b5abdd4097");
                        add(eMajorFlavour.C300, "4.0.0.14", "1.0.0.701", "7ebc43be-dfd7-4c42-823e-44e945007d3f");
                        add(eMajorFlavour.C300, "4.0.0.15", "1.0.0.701", "fa206f02-30c2-4a83-90d2-3241f922e033");

                        add(eMajorFlavour.C300, "4.0.0.16", "1.0.0.702", "0e7e6fa4-145d-4328-be86-d8400772c105");
                        add(eMajorFlavour.C300, "4.0.0.17", "1.0.0.702", "577ad52c-c607-4f63-8af6-0f81389b4d0a");
                        add(eMajorFlavour.C300, "4.0.0.18", "1.0.0.702", "9d374302-a84f-47df-987b-628a53243640");
                        add(eMajorFlavour.C300, "4.0.0.19", "1.0.0.702", "48c57501-20ce-45c9-a945-706651c925ad");
                        add(eMajorFlavour.C300, "4.0.0.20", "1.0.0.702", "c606d5ae-e933-4321-8311-346cb95f12a8");
                        add(eMajorFlavour.C300, "4.0.0.21", "1.0.0.702", "3d02828e-b841-473d-913a-c62a9df94667");
                        add(eMajorFlavour.C300, "4.0.0.22", "1.0.0.702", "bd27b083-68ad-471f-a2b3-4734b33e309c");
                        add(eMajorFlavour.C300, "4.0.0.23", "1.0.0.702", "34c387e7-789c-40d3-a745-330211648e57");
                        add(eMajorFlavour.C300, "4.0.0.24", "1.0.0.702", "007c73ac-7bcf-4e66-8bd7-89916ceb04a7");
                        add(eMajorFlavour.C300, "4.0.0.25", "1.0.0.702", "d8a1d367-241f-43d0-919f-540a03a974cb");
                        add(eMajorFlavour.C300, "4.0.0.26", "1.0.0.702", "fd3e943a-ea50-4501-abee-828096f4026a");
                        add(eMajorFlavour.C300, "4.0.0.27", "1.0.0.702", "9f91a1d6-bcb0-48b9-a82e-b36fcfc33423");

                        // The core build steps from 702 to 710 at 4.0.0.28. Nothing requires the
                        // core numbers to rise by one, since CanIRun only asks whether the current
                        // core is greater than or equal to the stored one.
                        add(eMajorFlavour.C300, "4.0.0.28", "1.0.0.710", "f017c6a9-c8c6-4ea7-a972-cdbd49611bac");
                        add(eMajorFlavour.C300, "4.0.0.29", "1.0.0.710", "05afebc7-3233-43a6-8c1f-5cb01c6e74a9");
                        add(eMajorFlavour.C300, "4.0.0.30", "1.0.0.710", "57a4c4f4-0c03-438f-9be9-f3c5d089c910");
                        add(eMajorFlavour.C300, "4.0.0.31", "1.0.0.710", "08ab7bc6-76fc-4d2f-a063-cbf9218b7f67");

                        add(eMajorFlavour.C300, "4.0.0.32", "1.0.0.711", "ea9e3559-917e-4908-9a7e-80afa42258b2");
                        add(eMajorFlavour.C300, "4.0.0.33", "1.0.0.711", "89f33765-08fc-410b-a54d-a1eb9e4f68c6");
                        add(eMajorFlavour.C300, "4.0.0.34", "1.0.0.711", "1b16df77-760f-4215-b88f-c89503833a52");

                        add(eMajorFlavour.C300, "4.0.0.35", "1.0.0.712", "e2a785ee-9a99-474a-ac5e-96f68d5862c1");
                        add(eMajorFlavour.C300, "4.0.0.36", "1.0.0.712", "2e50e1f4-482d-4a41-9c71-fc0a39bd0250");
                        add(eMajorFlavour.C300, "4.0.0.37", "1.0.0.712", "901c8378-4942-4bfe-811e-52c06a4625e5");
                        add(eMajorFlavour.C300, "4.0.0.38", "1.0.0.712", "d689ab97-eb19-4f60-ac16-badd8bf9fab4");
                        add(eMajorFlavour.C300, "4.0.0.39", "1.0.0.712", "f815fa17-eb39-4d5b-bcea-4e4bdc5bbbcc");
                        add(eMajorFlavour.C300, "4.0.0.40", "1.0.0.712", "78e69216-ded2-45e8-a16c-65fd58425be2");
                        add(eMajorFlavour.C300, "4.0.0.41", "1.0.0.712", "3cd86837-a5c9-4b8d-9565-3e4367a99046");
                        add(eMajorFlavour.C300, "4.0.0.42", "1.0.0.712", "e8f5959f-df50-4a46-b79d-54bd9142de91");
                        add(eMajorFlavour.C300, "4.0.0.43", "1.0.0.712", "56134a1f-2f03-4938-92bd-f7f0def749ea");
                        add(eMajorFlavour.C300, "4.0.0.44", "1.0.0.712", "daaed1b6-1bf0-4644-b856-39a15b943f07");
                        add(eMajorFlavour.C300, "4.0.0.45", "1.0.0.712", "d0f71cc7-e440-4ab7-ab78-bdc2f542e2c8");

                        add(eMajorFlavour.C300, "4.0.0.46", "1.0.0.713", "4e80caeb-fc37-44b1-8376-a553a16d2f1d");
                        add(eMajorFlavour.C300, "4.0.0.47", "1.0.0.713", "22c1493e-db66-493e-896b-4fe865e0447b");
                        add(eMajorFlavour.C300, "4.0.0.48", "1.0.0.713", "4bf83919-f1be-4470-a1f8-edf0f33394e1");
                        add(eMajorFlavour.C300, "4.0.0.49", "1.0.0.713", "1cd9611f-bf2e-40ac-be1a-6f0ea40f5130");
                        add(eMajorFlavour.C300, "4.0.0.50", "1.0.0.713", "56894f3c-376c-4f8b-aea6-a827b2118715");
                        add(eMajorFlavour.C300, "4.0.0.51", "1.0.0.713", "35fc725e-9283-4c82-bab3-f1a26784e42a");
                        add(eMajorFlavour.C300, "4.0.0.52", "1.0.0.713", "b5072e61-0659-4a93-bc89-0dd6b0ab40af");
                        add(eMajorFlavour.C300, "4.0.0.53", "1.0.0.713", "b09b818b-791b-48c9-a659-29dfe4a4e123");
                        add(eMajorFlavour.C300, "4.0.0.54", "1.0.0.713", "93e246b1-d11d-442e-91f4-593195308b5c");
                        add(eMajorFlavour.C300, "4.0.0.55", "1.0.0.713", "68910975-0fa3-4802-86f1-ac24c7248703");
                        add(eMajorFlavour.C300, "4.0.0.56", "1.0.0.713", "04b2547c-decd-4cd5-a3e6-87075ee5ae6a");
                        add(eMajorFlavour.C300, "4.0.0.57", "1.0.0.713", "6fad84a2-b53e-40f6-9ab8-58c79209611f");
                        add(eMajorFlavour.C300, "4.0.0.58", "1.0.0.713", "096a864c-53f0-4b92-9f92-adac524024c4");
                        add(eMajorFlavour.C300, "4.0.0.59", "1.0.0.713", "b6185467-d2be-40e6-b421-f9531d506eb0");

                        add(eMajorFlavour.C300, "4.0.0.60", "1.0.0.714", "d84f16fd-6151-4edb-ad14-2420c13568dc");
                        add(eMajorFlavour.C300, "4.0.0.61", "1.0.0.714", "67f7e423-c9ce-4262-8445-ed896f4c28e5");
                        add(eMajorFlavour.C300, "4.0.0.62", "1.0.0.714", "e842281e-e397-404f-9ea2-b0a4fda4cb77");
                        add(eMajorFlavour.C300, "4.0.0.63", "1.0.0.714", "0fe9262e-6191-4d53-9e9a-3125616ef8a8");
                        add(eMajorFlavour.C300, "4.0.0.64", "1.0.0.714", "3befdabb-9e27-4eea-b984-a064b8389251");
                        add(eMajorFlavour.C300, "4.0.0.65", "1.0.0.714", "25734e8e-1921-4888-80e6-08f77a7fda07");
                        add(eMajorFlavour.C300, "4.0.0.66", "1.0.0.714", "11d3d320-ef17-4d0d-aa0a-29a0b679241f");
                        add(eMajorFlavour.C300, "4.0.0.67", "1.0.0.714", "4e07d468-944c-4026-9f39-93af009e45ec");
                        add(eMajorFlavour.C300, "4.0.0.68", "1.0.0.714", "653c9868-d5d4-4e6e-acfc-7223cdfc1f5c");
                        add(eMajorFlavour.C300, "4.0.0.69", "1.0.0.714", "37c0f375-7ff0-4076-97b7-d011ecd02e5d");
                        add(eMajorFlavour.C300, "4.0.0.70", "1.0.0.714", "ef9ac5f5-22da-4570-a097-cdebd8cdb2dc");
                        add(eMajorFlavour.C300, "4.0.0.71", "1.0.0.714", "183ad48b-7d63-4925-a4e1-a62f6b301a49");
                        add(eMajorFlavour.C300, "4.0.0.72", "1.0.0.714", "1017c219-3565-466e-b3c3-bb479bae3c9d");
                        add(eMajorFlavour.C300, "4.0.0.73", "1.0.0.714", "d281fafd-0879-45d8-a4a6-b1475cd272a6");
                        add(eMajorFlavour.C300, "4.0.0.74", "1.0.0.714", "d1a2b191-3e5a-4407-b306-5ad0d0946ac7");
                        add(eMajorFlavour.C300, "4.0.0.75", "1.0.0.714", "6008141f-515c-47ed-81e7-52487c668e0a");
                        add(eMajorFlavour.C300, "4.0.0.76", "1.0.0.714", "e99fa5ef-180e-4a44-90a2-43afa0d58842");
                        add(eMajorFlavour.C300, "4.0.0.77", "1.0.0.714", "8b0bc395-3526-4f56-b552-0cd6f80ab052");
                        add(eMajorFlavour.C300, "4.0.0.78", "1.0.0.714", "7c6f2be4-8c41-42b3-96b9-72c83589ec5d");
                        add(eMajorFlavour.C300, "4.0.0.79", "1.0.0.714", "06c4cec2-0dc2-4837-af92-366c4b682d8d");
                        add(eMajorFlavour.C300, "4.0.0.80", "1.0.0.714", "b9cb5438-815e-49ec-bde9-a8f040ff15e0");
                        add(eMajorFlavour.C300, "4.0.0.81", "1.0.0.714", "51e294cd-2155-4bb1-b5fe-a4aed19e68a2");

                        add(eMajorFlavour.C300, "4.0.0.82", "1.0.0.715", "7a899011-1ad2-4acf-af70-1568b7b8ad19");
                        add(eMajorFlavour.C300, "4.0.0.83", "1.0.0.715", "395650e6-07d2-4e76-84df-dfda8b7fec40");
                        add(eMajorFlavour.C300, "4.0.0.84", "1.0.0.715", "5b9a83a3-7174-4b95-8ac8-6886963c3207");
                        add(eMajorFlavour.C300, "4.0.0.85", "1.0.0.715", "ae94f7dd-b2a6-42d3-985e-a9a96abb7ecc");
                        add(eMajorFlavour.C300, "4.0.0.86", "1.0.0.715", "04929a08-90ed-4173-a074-e273c50a18d5");
                        add(eMajorFlavour.C300, "4.0.0.87", "1.0.0.715", "640386c8-a125-457b-9438-aff0d5ff5e2f");
                        add(eMajorFlavour.C300, "4.0.0.88", "1.0.0.715", "abb57e13-2db3-45ef-a7ee-7d1cd34b0cf8");
                        add(eMajorFlavour.C300, "4.0.0.89", "1.0.0.715", "aa5adadf-5d7a-4c8e-8f7e-e172785e0789");
                        add(eMajorFlavour.C300, "4.0.0.90", "1.0.0.715", "3d844f3c-987b-4870-b031-cec27496f983");
                        add(eMajorFlavour.C300, "4.0.0.91", "1.0.0.715", "0a7f9297-c3d4-4d6e-ab77-abe7ad8def95");
                        add(eMajorFlavour.C300, "4.0.0.92", "1.0.0.715", "1661b1b4-56b7-4183-b0ec-1c005c709a3b");
                        add(eMajorFlavour.C300, "4.0.0.93", "1.0.0.715", "fa2f5bf1-c64c-4077-a6ff-6cc2b6f95c35");
                        add(eMajorFlavour.C300, "4.0.0.94", "1.0.0.715", "dcdf0ce8-3e19-4ff4-ab01-d335979247d8");
                        add(eMajorFlavour.C300, "4.0.0.95", "1.0.0.715", "b7723801-d1de-4a9d-9c64-87ed5068323a");
                        add(eMajorFlavour.C300, "4.0.0.96", "1.0.0.715", "9c6d48a9-201b-4654-bd6e-b14f77140827");
                        add(eMajorFlavour.C300, "4.0.0.97", "1.0.0.715", "d70ccfb5-ddb6-494a-9b2c-fd20d9613b47");
                        add(eMajorFlavour.C300, "4.0.0.98", "1.0.0.715", "096f088c-2c6a-42da-8dff-83946f4ebe0d");
                        add(eMajorFlavour.C300, "4.0.0.99", "1.0.0.715", "032179ed-5d43-46e3-90a5-b33a9fb697d9");
                        add(eMajorFlavour.C300, "4.0.0.100", "1.0.0.715", "31664c2e-930d-4592-a793-0a99fc4b8ecd");
                        add(eMajorFlavour.C300, "4.0.0.101", "1.0.0.715", "8d35a2e6-ae62-4773-962f-cd2e990f061f");
                        add(eMajorFlavour.C300, "4.0.0.102", "1.0.0.715", "a09b510c-c164-41d8-b4ba-15efdcff2dc7");
                        add(eMajorFlavour.C300, "4.0.0.103", "1.0.0.715", "91bcc79e-a651-4274-a0fd-3e594e7bd9a1");
                        add(eMajorFlavour.C300, "4.0.0.104", "1.0.0.715", "d14edb36-bbb2-4d5c-97b0-95944e2b294f");
                        add(eMajorFlavour.C300, "4.0.0.105", "1.0.0.715", "349f1087-1106-49b0-890c-34c921fbc7e9");
                        add(eMajorFlavour.C300, "4.0.0.106", "1.0.0.715", "338151bd-537a-4742-b791-8e6c03f9cfba");
                        add(eMajorFlavour.C300, "4.0.0.107", "1.0.0.715", "fc92f737-fbed-4d16-9edd-5df84326db6e");
                        add(eMajorFlavour.C300, "4.0.0.108", "1.0.0.715", "a4233e45-b4dd-4f5d-8d90-bfaae7956406");
                        add(eMajorFlavour.C300, "4.0.0.109", "1.0.0.715", "dee4d006-201d-4dc8-84dc-8d9b84b69d3b");
                        add(eMajorFlavour.C300, "4.0.0.110", "1.0.0.715", "b6ac6f27-196c-456b-bc8b-2d5726ec674a");
                        add(eMajorFlavour.C300, "4.0.0.111", "1.0.0.715", "1e6a272b-56a7-4ab1-9617-e19b4e35e3da");

                        add(eMajorFlavour.C300, "4.0.0.112", "1.0.1.716", "bf15a7c6-bffe-476a-bd6f-c413738de14f");
                        add(eMajorFlavour.C300, "4.0.0.113", "1.0.1.716", "19acda11-fd8c-49f1-b138-7d802e36e792");
                        add(eMajorFlavour.C300, "4.0.0.114", "1.0.1.716", "cfe039a9-2888-4d91-b1dd-e3330268ee2c");
                        add(eMajorFlavour.C300, "4.0.0.115", "1.0.1.716", "bdb860f8-13a8-4340-b964-2d83f317b4bd");
                        add(eMajorFlavour.C300, "4.0.0.116", "1.0.1.716", "cf45dc3b-3cd5-4a5c-bc95-5dc831c6c5e7");
                        add(eMajorFlavour.C300, "4.0.0.117", "1.0.1.716", "ce715561-656a-4cb6-8cd4-be15209a2aa2");
                        add(eMajorFlavour.C300, "4.0.0.118", "1.0.1.716", "3f1be374-f7c2-472b-9366-2fd71bf95ba8");
                        add(eMajorFlavour.C300, "4.0.0.119", "1.0.1.716", "0f9aa8da-8cc5-4b2f-a7f4-20eb90eadf01");
                        add(eMajorFlavour.C300, "4.0.0.120", "1.0.1.716", "449a94ad-dbf9-44fb-b4fd-f12d4ff7fdd9");
                        add(eMajorFlavour.C300, "4.0.0.121", "1.0.1.716", "5b714185-ccaa-4e76-bf33-7f3afb017e96");
                        add(eMajorFlavour.C300, "4.0.0.122", "1.0.1.716", "3143c0ce-6ce2-454b-886b-7a43babb12ed");
                        add(eMajorFlavour.C300, "4.0.0.123", "1.0.1.716", "7c84c417-0d44-4ed6-99c4-25936177b8f7");
                        add(eMajorFlavour.C300, "4.0.0.124", "1.0.1.716", "35769d04-ceb9-4156-9bed-c04dfa3f1261");
                        add(eMajorFlavour.C300, "4.0.0.125", "1.0.1.716", "c2854776-e43a-497b-bef8-db3eb8abc233");
                        add(eMajorFlavour.C300, "4.0.0.126", "1.0.1.716", "339403ff-4754-4385-882c-6ef149ac175b");
                        add(eMajorFlavour.C300, "4.0.0.127", "1.0.1.716", "204c5561-aa87-4852-984e-9a8c5094f9dc");
                        add(eMajorFlavour.C300, "4.0.0.128", "1.0.1.716", "a02ff3a5-24e6-427b-9881-1523ef990399");
                        add(eMajorFlavour.C300, "4.0.0.129", "1.0.1.716", "7d09da85-45d5-46fe-8d67-0431219c2388");
                        add(eMajorFlavour.C300, "4.0.0.130", "1.0.1.716", "fe4f4f7d-31b0-4a5b-8db2-666a7847f758");
                        add(eMajorFlavour.C300, "4.0.0.131", "1.0.1.716", "94ad8ef9-2126-4910-9912-bf065de753bd");
                        add(eMajorFlavour.C300, "4.0.0.132", "1.0.1.716", "8971cfd8-45f6-4538-9da8-92bf71e1973d");
                        add(eMajorFlavour.C300, "4.0.0.133", "1.0.1.716", "ed31ca05-b466-41aa-b629-11ce648b6dc4");
                        add(eMajorFlavour.C300, "4.0.0.134", "1.0.1.716", "48ef68db-2c34-491d-be13-c91d7a87113c");
                        add(eMajorFlavour.C300, "4.0.0.135", "1.0.1.716", "24e66988-0bea-497f-a94a-793eefe50826");
                        add(eMajorFlavour.C300, "4.0.0.136", "1.0.1.716", "70279f78-718f-4f03-85fd-afdcf095d2cf");
                        add(eMajorFlavour.C300, "4.0.0.137", "1.0.1.716", "3dc0061a-b0c1-4816-a9b7-8b8130a674f6");
                        add(eMajorFlavour.C300, "4.0.0.138", "1.0.1.716", "6445e75d-4eff-451a-be47-defc37a52c9c");
                        add(eMajorFlavour.C300, "4.0.0.139", "1.0.1.716", "45789df5-3eb3-44ed-9402-fffcb7669d63");
                        add(eMajorFlavour.C300, "4.0.0.140", "1.0.1.716", "bbdea3ae-c427-42e0-bb00-d7a5191f9c52");
                        add(eMajorFlavour.C300, "4.0.0.141", "1.0.1.716", "082bef3c-9bd1-4ab5-a959-b8e96be939d0");
                        add(eMajorFlavour.C300, "4.0.0.142", "1.0.1.716", "a99fa2ed-2093-42d8-86a8-2e10adfa1a1b");
                        add(eMajorFlavour.C300, "4.0.0.143", "1.0.1.716", "f964df8f-a877-497d-a9ae-21d906a43c91");
                        add(eMajorFlavour.C300, "4.0.0.144", "1.0.1.716", "f45b3f0b-d0ae-4a22-aa37-370315c0f5c7");
                        add(eMajorFlavour.C300, "4.0.0.145", "1.0.1.716", "b21c5883-fd49-488f-a1fc-18003266cdda");
                        add(eMajorFlavour.C300, "4.0.0.146", "1.0.1.716", "15c8f871-95ba-4a24-8c4e-0b8461a735db");
                        add(eMajorFlavour.C300, "4.0.0.147", "1.0.1.716", "ac715227-9369-480e-aab5-fb8d95f542c2");

                        add(eMajorFlavour.C300, "4.1.0.148", "1.1.1.717", "1ee8c77a-8e1b-4503-aebf-9bd23e5626a0");
                        add(eMajorFlavour.C300, "4.1.0.149", "1.1.1.717", "6685e9f3-827d-4fb6-80ec-f63da0ba4193");
                        add(eMajorFlavour.C300, "4.1.0.150", "1.1.1.717", "b1814dda-dcb4-4a90-b212-6ed972c0477f");
                        add(eMajorFlavour.C300, "4.1.0.151", "1.1.1.717", "7d1bdf45-231d-4c83-9b71-4a7aeeab3cd0");
                        add(eMajorFlavour.C300, "4.1.0.152", "1.1.1.717", "e3cc405b-9d3c-4476-94a2-5487c8173a13");
                        add(eMajorFlavour.C300, "4.1.0.153", "1.1.1.717", "7316250c-2619-4f10-a9e4-8b9bc1e3a851");
                        add(eMajorFlavour.C300, "4.1.0.154", "1.1.1.717", "eb67a074-fa48-455d-aaf1-c35c4bcf838d");
                        add(eMajorFlavour.C300, "4.1.0.155", "1.1.1.717", "459b7261-c63d-4629-b78b-e71e6797b436");
                        add(eMajorFlavour.C300, "4.1.0.156", "1.1.1.717", "ae3fee38-223d-4f64-8119-4ad3ae909dbb");
                        add(eMajorFlavour.C300, "4.1.0.157", "1.1.1.717", "5b816469-cea1-4b83-9382-4d5c872aa822");
                        add(eMajorFlavour.C300, "4.1.0.158", "1.1.1.717", "b6fa1206-81f6-4cda-9e83-50fda20555c1");
                        add(eMajorFlavour.C300, "4.1.0.159", "1.1.1.717", "beafdb24-f2fb-4d16-a910-77a21536ccaa");
                        add(eMajorFlavour.C300, "4.1.0.160", "1.1.1.717", "c4ab1313-b0c0-44c8-9343-52b33d0c0255");
                        add(eMajorFlavour.C300, "4.1.0.161", "1.1.1.717", "440a4fbb-14c3-4f31-b206-3a02fd992a35");
                        add(eMajorFlavour.C300, "4.1.0.162", "1.1.1.717", "55becc28-1f29-48fb-add5-787efe3483e3");
                        add(eMajorFlavour.C300, "4.1.0.163", "1.1.1.717", "5f6b3659-8eec-464e-9de0-6d23a2a7737d");
                        add(eMajorFlavour.C300, "4.1.0.164", "1.1.1.717", "924aa505-1c80-4401-b4ed-bd9ee400e736");
                        add(eMajorFlavour.C300, "4.1.0.165", "1.1.1.717", "bedb55fe-a923-4ddd-9095-2b217dea9964");

                        add(eMajorFlavour.C300, "4.1.0.166", "1.1.1.718", "53dc3432-3a86-4ed4-9fe1-d324f2692eff");

                        add(eMajorFlavour.C300, "4.1.0.167", "1.1.1.719", "dab3ded0-e2cb-448c-9c89-52d45474c8ba");

                        add(eMajorFlavour.C300, "4.1.0.168", "1.1.1.720", "a4114673-12c7-4d6a-8c7c-16abf2df1a23");

                        add(eMajorFlavour.C300, "4.1.0.169", "1.1.1.721", "6fb6c78f-f484-42a5-9889-60b22982a0b9");

                        add(eMajorFlavour.C300, "4.1.0.170", "1.1.1.722", "8ff0e814-2b0f-46fd-bdab-2d3841ed04fa");

                        add(eMajorFlavour.C300, "4.1.0.171", "1.1.1.723", "cd9febd5-081a-46f6-a520-18446981f1aa");

                        add(eMajorFlavour.C300, "4.1.0.172", "1.1.1.724", "54e8fabd-b0f4-4159-84e7-895738b90dc0");

                        add(eMajorFlavour.C300, "4.1.0.173", "1.1.1.725", "1c0e8884-e937-435e-ba6d-dc7e64b8aedb");

                        add(eMajorFlavour.C300, "4.1.0.174", "1.1.1.726", "e2755163-5734-40fe-8474-ed0b0a6c63ea");

                        add(eMajorFlavour.C300, "4.1.0.175", "1.1.1.727", "7af609e0-60cd-409f-9a56-d86215749afa");

                        add(eMajorFlavour.C300, "4.1.0.176", "1.1.1.728", "95ac1e09-e075-4323-9991-12c132b622f8");

                        add(eMajorFlavour.C300, "4.1.0.177", "1.1.1.729", "53ac1468-a5bb-497e-afd3-0cf60848f3f0");

                        add(eMajorFlavour.C300, "4.1.0.178", "1.1.1.730", "1b54925c-05b7-40b7-a7fe-1b076efc6512");

                        add(eMajorFlavour.C300, "4.1.0.179", "1.1.1.731", "d3e37465-fe79-41fa-be4b-a37e36e58f3f");

                        add(eMajorFlavour.C300, "4.1.0.180", "1.1.1.732", "cb626d6f-5071-4b49-8c64-2955d591476a");

                        add(eMajorFlavour.C300, "4.1.0.181", "1.1.1.733", "bc3c1e41-4df9-4594-99d5-f5a820a57464");

                        add(eMajorFlavour.C300, "4.1.0.182", "1.1.1.734", "c776978d-2ea1-4aea-8b20-e8e69a99c317");

                        add(eMajorFlavour.C300, "4.1.0.183", "1.1.1.735", "503b7dcd-1b5c-4700-a143-5d4df4cd13e3");

                        add(eMajorFlavour.C300, "4.1.0.184", "1.1.1.736", "55228c89-8bb8-4c9d-9415-83d0b0515af7");

                        add(eMajorFlavour.C300, "4.1.0.185", "1.1.1.737", "820313da-bd7f-4c9b-b6dd-80b736993649");

                        add(eMajorFlavour.C300, "4.1.0.186", "1.1.1.738", "4d0ddb45-394b-4358-aaf1-715de08830b5");

                        add(eMajorFlavour.C300, "4.1.0.187", "1.1.1.739", "8b2a2410-e3a1-42bb-931e-da3fc49df6b8");

                        add(eMajorFlavour.C300, "4.1.0.188", "1.1.1.740", "df78ab3a-bf68-4d8b-bc8e-b75a4399d22e");

                        add(eMajorFlavour.C300, "4.1.0.189", "1.1.1.741", "d2a6aee6-89c9-46d2-92d5-ab1a381838fb");

                        add(eMajorFlavour.C300, "4.1.0.190", "1.1.1.742", "5a6a5b84-aa54-47d4-a429-b7ec74e1fb6f");

                        add(eMajorFlavour.C300, "4.1.0.191", "1.1.1.743", "40378648-6464-49d0-839a-354456d7f1ec");

                        add(eMajorFlavour.C300, "4.1.0.192", "1.1.1.744", "11d94dd7-1e4b-4594-9fef-b81372edaa0d");

                        add(eMajorFlavour.C300, "4.1.0.193", "1.1.1.745", "bf13b6e6-bcc1-4d56-8a3f-e9987fb2228f");

                        add(eMajorFlavour.C300, "4.1.0.194", "1.1.1.746", "63da7a12-2b70-41b1-b6b2-d4be0b343de1");

                        add(eMajorFlavour.C300, "4.1.0.195", "1.1.1.747", "88235dc8-e395-4ee6-9986-fc3b5a529fa7");

                        add(eMajorFlavour.C300, "4.1.0.196", "1.1.1.748", "8be7087c-9190-4ae0-b606-09a3fdc0ff3b");

                        add(eMajorFlavour.C300, "4.1.0.197", "1.1.1.749", "79180c8d-b309-4193-a213-f3676a40d49e");

                        add(eMajorFlavour.C300, "4.1.0.198", "1.1.1.750", "3c05f7cd-8204-4c73-8ef7-915dfcc3cc26");

                        add(eMajorFlavour.C300, "4.1.0.199", "1.1.1.751", "47d4a7e8-5962-4a04-94ed-40a330c1a3e6");

                        add(eMajorFlavour.C300, "4.1.0.200", "1.1.1.752", "27610bb2-cdc2-4aab-a35e-e5630f430b08");

                        add(eMajorFlavour.C300, "4.1.0.201", "1.1.1.753", "25266e3a-907a-429e-88f1-86df6a08c5ad");

                        add(eMajorFlavour.C300, "4.1.0.202", "1.1.1.754", "fa18a6a2-2cd0-48a6-9be7-f4f2f1bd6698");

                        add(eMajorFlavour.C300, "4.1.0.203", "1.1.1.755", "d4b43463-6feb-4f9b-9559-a6fe7a02d18a");

                        add(eMajorFlavour.C300, "4.1.0.204", "1.1.1.756", "25fedd65-f07a-4525-baf1-1f692218f64c");

                        add(eMajorFlavour.C300, "4.1.0.205", "1.1.1.757", "baddf711-b16a-493d-88c7-c35aadbe0b3f");

                        add(eMajorFlavour.C300, "4.1.0.206", "1.1.1.758", "90a8ad4b-8898-4226-b6c9-dd93efaa96dc");

                        add(eMajorFlavour.C300, "4.1.0.207", "1.1.1.759", "ad719848-4999-412f-96fc-53c3b4f131ca");

                        add(eMajorFlavour.C300, "4.1.0.208", "1.1.1.760", "c37370fc-5ac4-48bb-8198-c1da0cfcc0ec");

                        add(eMajorFlavour.C300, "4.1.0.209", "1.1.1.761", "eb013977-b619-48bb-b87b-80de4a2e055e");

                        add(eMajorFlavour.C300, "4.1.0.210", "1.1.1.762", "406bcd81-2fa3-4c3f-8bcd-f43b60581440");

                        add(eMajorFlavour.C300, "4.1.0.211", "1.1.1.763", "5d195939-ceef-4985-9bec-a18df6feb25e");

                        add(eMajorFlavour.C300, "4.1.0.212", "1.1.1.764", "b8d20bb8-d9d9-4666-af6d-aa870270f7ad");

                        add(eMajorFlavour.C300, "4.1.0.213", "1.1.1.765", "ef63892a-8c2e-4bc9-8c7e-971c4f1c42e1");

                        add(eMajorFlavour.C300, "4.1.0.214", "1.1.1.766", "e9f74fd3-167a-4734-a612-0eb736aebd1a");

                        add(eMajorFlavour.C300, "4.1.0.215", "1.1.1.767", "7669d1bc-fa49-4bdb-bc48-159131026aa9");

                        add(eMajorFlavour.C300, "4.1.0.216", "1.1.1.768", "67d0e8c8-e599-4440-8017-26872348a657");

                        add(eMajorFlavour.C300, "4.1.0.217", "1.1.1.769", "5b14171f-581e-4b8f-af57-6028fefc127b");

                        add(eMajorFlavour.C300, "4.1.0.218", "1.1.1.770", "2bebb6ec-821b-40b6-b47e-9bcce39428f8");

                        add(eMajorFlavour.C300, "4.1.0.219", "1.1.1.771", "c2aeaf20-260a-49b7-84c6-5fd1cb49da49");

                        add(eMajorFlavour.C300, "4.1.0.220", "1.1.1.772", "e2ae1f52-101b-4979-8f38-0c67ce7c8abe");

                        add(eMajorFlavour.C300, "4.1.0.221", "1.1.1.773", "70bbd3f6-5ede-4b4d-a5b2-60e97e7303da");

                        add(eMajorFlavour.C300, "4.1.0.222", "1.1.1.774", "286aa3fe-dedb-4592-ac5f-3f3dafdfa6a6");

                        add(eMajorFlavour.C300, "4.1.0.223", "1.1.1.775", "3d5ee59c-8272-473a-8ada-490a707329fe");

                        add(eMajorFlavour.C300, "4.1.0.224", "1.1.1.776", "c5e31f96-e5f6-4627-a30c-0decdc6a9f4d");

                        add(eMajorFlavour.C300, "4.1.0.225", "1.1.1.777", "31b23377-fb57-43a1-870c-a2b8019354a6");

                        add(eMajorFlavour.C300, "4.1.0.226", "1.1.1.778", "942cd22a-8f82-4b48-afde-a9ded3057c79");

                        add(eMajorFlavour.C300, "4.1.0.227", "1.1.1.779", "6c8649d4-e199-4f5e-b112-84998fa400bc");

                        add(eMajorFlavour.C300, "4.1.0.228", "1.1.1.780", "07e779eb-d5ec-4713-aad0-8f953db0b3f2");

                        add(eMajorFlavour.C300, "4.1.0.229", "1.1.1.781", "413918f5-95a9-499e-bb73-0d38b8556521");

                        add(eMajorFlavour.C300, "4.1.0.230", "1.1.1.782", "480c1fdc-0d55-4292-8f4f-922ec15fa775");

                        add(eMajorFlavour.C300, "4.1.0.231", "1.1.1.783", "042d95fa-4e95-40a5-8c50-be97ff3839cd");

                        add(eMajorFlavour.C300, "4.1.0.232", "1.1.1.784", "6b8b8c1c-405e-4965-bef4-cb1faca01f4f");

                        add(eMajorFlavour.C300, "4.1.0.233", "1.1.1.785", "775676fe-40f1-4c8f-b726-fe1ebb69b9ee");

                        add(eMajorFlavour.C300, "4.1.0.234", "1.1.1.786", "54b97c37-728b-40df-8d24-d879726a2a2a");

                        add(eMajorFlavour.C300, "4.1.0.235", "1.1.1.787", "ab485c1d-5dee-4438-a2d6-d1a13db76555");

                        add(eMajorFlavour.C300, "4.1.0.236", "1.1.1.788", "6ae04974-8e77-4f4c-9982-0d36055c2c75");

                        add(eMajorFlavour.C300, "4.1.0.237", "1.1.1.789", "7e415499-a62f-49b5-bc5b-e193133e35b9");

                        add(eMajorFlavour.C300, "4.1.0.238", "1.1.1.790", "aa467eba-c552-40a6-8efb-0ef86e5f7e15");

                        add(eMajorFlavour.C300, "4.1.0.239", "1.1.1.791", "41c0808a-0d0a-4b96-898a-3c782d27d50c");

                        add(eMajorFlavour.C300, "4.1.0.240", "1.1.1.792", "24c765e6-c2d0-434b-8245-29b93af3b896");

                        add(eMajorFlavour.C300, "4.1.0.241", "1.1.1.793", "838fca08-3704-4352-b566-3979446687da");

                        add(eMajorFlavour.C300, "4.1.0.242", "1.1.1.794", "fd5f98f6-7a8d-4cdf-a906-3b821d587776");

                        add(eMajorFlavour.C300, "4.1.0.243", "1.1.1.795", "31fe22ed-fb64-44a9-a544-2786289f006a");

                        add(eMajorFlavour.C300, "4.1.0.244", "1.1.1.796", "59b92775-39e2-455c-b078-426ffc1ca56d");

                        add(eMajorFlavour.C300, "4.1.0.245", "1.1.1.797", "d0e7350e-aaa8-45e8-ad0f-54948d544a56");

                        add(eMajorFlavour.C300, "4.1.0.246", "1.1.1.798", "202a255b-0e74-41ee-b2ff-aeb1d68bde24");

                        add(eMajorFlavour.C300, "4.1.0.247", "1.1.1.799", "5c6f087b-1e4f-4f7f-b256-738270b467cd");

                        add(eMajorFlavour.C300, "4.1.0.248", "1.1.1.800", "843f1aae-a989-422d-afc2-8c482a0a7f91");

                        add(eMajorFlavour.C300, "4.1.0.249", "1.1.1.801", "2f9c9de1-ea8f-47a9-8d8c-51738a703a28");

                        add(eMajorFlavour.C300, "4.1.0.250", "1.1.1.802", "42d7402a-dd7f-4030-a4b9-c67aa00252ef");

                        add(eMajorFlavour.C300, "4.1.0.251", "1.1.1.803", "b6fe5f49-ce49-4837-b957-7050a276d225");

                        add(eMajorFlavour.C300, "4.1.0.252", "1.1.1.804", "bb5a20f2-dff7-40d0-b6b5-b5765a523443");

                        add(eMajorFlavour.C300, "4.1.0.253", "1.1.1.805", "69b1fde2-2109-4e37-8cb6-d081ba1e500f");

                        add(eMajorFlavour.C300, "4.1.0.254", "1.1.1.806", "fcabc3e6-becb-4dc9-8d9c-f4c1146a8196");

                        add(eMajorFlavour.C300, "4.1.0.255", "1.1.1.807", "cc06f61b-0d62-42b3-acaf-b81ae0c9e88c");

                        add(eMajorFlavour.C300, "4.1.0.256", "1.1.1.808", "90c0ecb4-dff7-4ad4-aeab-3505fb9bd492");

                        add(eMajorFlavour.C300, "4.1.0.257", "1.1.1.809", "1850cb69-0777-4cfe-ad15-13e423a84ee6");

                        add(eMajorFlavour.C300, "4.1.0.258", "1.1.1.810", "4a50bf9e-3a80-46ef-8d9c-dd0f1ef83925");

                        add(eMajorFlavour.C300, "4.1.0.259", "1.1.1.811", "c3f57025-803c-4c98-87cf-120cf4065fe1");

                        add(eMajorFlavour.C300, "4.1.0.260", "1.1.1.812", "b8541dbd-f7e1-4119-9295-b0cfe6d5d301");

                        add(eMajorFlavour.C300, "4.1.0.261", "1.1.1.813", "a4acde78-644e-43c9-8173-dda79862cd47");

                        add(eMajorFlavour.C300, "4.1.0.262", "1.1.1.814", "ca6b41c5-196d-4dbd-bc39-2a47c6f5bfd0");

                        add(eMajorFlavour.C300, "4.1.0.263", "1.1.1.815", "21869866-2881-4fda-97c4-5a306da6dfa5");

                        add(eMajorFlavour.C300, "4.1.0.264", "1.1.1.816", "f4d9b06f-1873-45f7-8ea3-2ceabfbaac02");

                        add(eMajorFlavour.C300, "4.1.0.265", "1.1.1.817", "e0b5e82d-1a88-450f-960c-c938a1f40b7b");

                        add(eMajorFlavour.C300, "4.1.0.266", "1.1.1.818", "020ea463-8617-41a8-90bb-f2768602aed1");

                        add(eMajorFlavour.C300, "4.1.0.267", "1.1.1.819", "2c3bb9f3-f07e-48b6-ab03-c06ac4d77cfd");

                        add(eMajorFlavour.C300, "4.1.0.268", "1.1.1.820", "41089f73-dc5c-4dd0-aa62-da470cf7d60d");

                        add(eMajorFlavour.C300, "4.1.0.269", "1.1.1.821", "23fc161d-a0c5-499b-8a2a-de28c2eb4d00");

                        add(eMajorFlavour.C300, "4.1.0.270", "1.1.1.822", "c62b4826-67b0-4f5a-946e-ceebf0f6d202");

                        add(eMajorFlavour.C300, "4.1.0.271", "1.1.1.823", "0a8ac790-24d2-46bb-8272-b0373ce3a9bc");

                        add(eMajorFlavour.C300, "4.1.0.272", "1.1.1.824", "1b6180a1-d389-4e2a-a82c-a4234c87dceb");

                        add(eMajorFlavour.C300, "4.1.0.273", "1.1.1.825", "0a5e659f-8a6b-4b36-b21d-6cfad2de79eb");

                        add(eMajorFlavour.C300, "4.1.0.274", "1.1.1.826", "9af417c1-16cb-4b0b-8317-e4ca691b54b7");

                        add(eMajorFlavour.C300, "4.1.0.275", "1.1.1.827", "15072b5b-28c4-469b-a96d-6cd465a16ebf");

                        add(eMajorFlavour.C300, "4.1.0.276", "1.1.1.828", "ebd75098-c5c3-4f0c-84fb-bc3f3e0c4d6e");

                        add(eMajorFlavour.C300, "4.1.0.277", "1.1.1.829", "3c313abb-dcba-4530-9dbc-faa3072c6df9");

                        add(eMajorFlavour.C300, "4.1.0.278", "1.1.1.830", "fa77b19e-1de8-4298-8ecc-79f916f6e275");

                        add(eMajorFlavour.C300, "4.1.0.279", "1.1.1.831", "b78ac16f-3357-4bec-9183-b0be6a0d04c1");

                        add(eMajorFlavour.C300, "4.1.0.280", "1.1.1.832", "2324f042-f819-4c8b-9d27-8b5405bb1b2e");

                        add(eMajorFlavour.C300, "4.1.0.281", "1.1.1.833", "aae8993e-9c23-4c87-91a5-040ef5ab51d4");

                        add(eMajorFlavour.C300, "4.1.0.282", "1.1.1.834", "87bdf975-c122-459a-b181-57d46c5b8de1");

                        add(eMajorFlavour.C300, "4.1.0.283", "1.1.1.835", "86a65d0b-3761-429c-8dad-15ac5547e560");

                        add(eMajorFlavour.C300, "4.1.0.284", "1.1.1.836", "e0e888ff-756f-4d2c-afb7-f182cbef32e5");

                        add(eMajorFlavour.C300, "4.1.0.285", "1.1.1.837", "e4b091a6-7c6b-4056-abec-0ad80eb1fb85");

                        add(eMajorFlavour.C300, "4.1.0.286", "1.1.1.838", "2ddf7bd5-071f-408f-8b6d-c93fa632126b");

                        add(eMajorFlavour.C300, "4.1.0.287", "1.1.1.839", "3309d816-c9fd-42b0-918f-ac465b17d897");

                        add(eMajorFlavour.C300, "4.1.0.288", "1.1.1.840", "44947e49-8ca2-422c-a16f-f47f4ced3576");

                        add(eMajorFlavour.C300, "4.1.0.289", "1.1.1.841", "af960bae-f35e-494b-bb40-ef515099fdbe");

                        // From here on, all builds of one C300 minor line share a single install
                        // code. For example, every 4.2.300.x entry carries the same code.
                        add(eMajorFlavour.C300, "4.2.300.0", "1.2.850.0", "76c08bac-8092-4fe4-bec0-e6c8b00a2831");
                        add(eMajorFlavour.C300, "4.2.300.1", "1.2.850.1", "76c08bac-8092-4fe4-bec0-e6c8b00a2831");
                        add(eMajorFlavour.C300, "4.2.300.2", "1.2.850.2", "76c08bac-8092-4fe4-bec0-e6c8b00a2831");
                        add(eMajorFlavour.C300, "4.2.300.3", "1.2.850.3", "76c08bac-8092-4fe4-bec0-e6c8b00a2831");
                        add(eMajorFlavour.C300, "4.2.300.4", "1.2.850.4", "76c08bac-8092-4fe4-bec0-e6c8b00a2831");
                        add(eMajorFlavour.C300, "4.2.300.5", "1.2.850.5", "76c08bac-8092-4fe4-bec0-e6c8b00a2831");
                        add(eMajorFlavour.C300, "4.2.300.6", "1.2.850.6", "76c08bac-8092-4fe4-bec0-e6c8b00a2831");
                        add(eMajorFlavour.C300, "4.2.300.7", "1.2.850.7", "76c08bac-8092-4fe4-bec0-e6c8b00a2831");
                        add(eMajorFlavour.C300, "4.2.300.8", "1.2.850.8", "76c08bac-8092-4fe4-bec0-e6c8b00a2831");
                        add(eMajorFlavour.C300, "4.2.300.9", "1.2.850.9", "76c08bac-8092-4fe4-bec0-e6c8b00a2831");
                        add(eMajorFlavour.C300, "4.2.300.10", "1.2.850.10", "76c08bac-8092-4fe4-bec0-e6c8b00a2831");
                        add(eMajorFlavour.C300, "4.2.300.11", "1.2.850.11", "76c08bac-8092-4fe4-bec0-e6c8b00a2831");
                        add(eMajorFlavour.C300, "4.2.300.12", "1.2.850.12", "76c08bac-8092-4fe4-bec0-e6c8b00a2831");
                        add(eMajorFlavour.C300, "4.2.300.13", "1.2.850.13", "76c08bac-8092-4fe4-bec0-e6c8b00a2831");
                        add(eMajorFlavour.C300, "4.2.300.14", "1.2.850.14", "76c08bac-8092-4fe4-bec0-e6c8b00a2831");
                        add(eMajorFlavour.C300, "4.2.300.15", "1.2.850.15", "76c08bac-8092-4fe4-bec0-e6c8b00a2831");
                        // The 4.2.301 line starts with a different install code from the 4.2.300
                        // line. The file check compares the file's Code with the code on the exact
                        // release row, so a Code copied from a 4.2.300 row would not match a
                        // 4.2.301 release.
                        add(eMajorFlavour.C300, "4.2.301.0", "1.2.851.0", "e918d477-64ea-4f53-9ea2-9b5f422df1d4");
                        add(eMajorFlavour.C300, "4.2.301.1", "1.2.851.1", "e918d477-64ea-4f53-9ea2-9b5f422df1d4");
                        add(eMajorFlavour.C300, "4.2.301.2", "1.2.851.2", "e918d477-64ea-4f53-9ea2-9b5f422df1d4");
                        // 4.2.302 has eighteen builds, .0 to .17, on core 1.2.852 with the
                        // matching revision.
                        add(eMajorFlavour.C300, "4.2.302.0", "1.2.852.0", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.302.1", "1.2.852.1", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.302.2", "1.2.852.2", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.302.3", "1.2.852.3", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.302.4", "1.2.852.4", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.302.5", "1.2.852.5", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.302.6", "1.2.852.6", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.302.7", "1.2.852.7", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.302.8", "1.2.852.8", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.302.9", "1.2.852.9", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.302.10", "1.2.852.10", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.302.11", "1.2.852.11", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.302.12", "1.2.852.12", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.302.13", "1.2.852.13", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.302.14", "1.2.852.14", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.302.15", "1.2.852.15", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.302.16", "1.2.852.16", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.302.17", "1.2.852.17", "06eb627e-6154-4e98-b1db-dcac9895ff48");
                        add(eMajorFlavour.C300, "4.2.303.0", "1.2.853.0", "f0475b8e-dfde-4d89-bc61-aed3abb63823");
                        add(eMajorFlavour.C300, "4.2.303.1", "1.2.853.1", "f0475b8e-dfde-4d89-bc61-aed3abb63823");
                        add(eMajorFlavour.C300, "4.2.303.2", "1.2.853.2", "f0475b8e-dfde-4d89-bc61-aed3abb63823");
                        add(eMajorFlavour.C300, "4.2.303.3", "1.2.853.3", "f0475b8e-dfde-4d89-bc61-aed3abb63823");
                        add(eMajorFlavour.C300, "4.2.303.4", "1.2.853.4", "f0475b8e-dfde-4d89-bc61-aed3abb63823");
                        add(eMajorFlavour.C300, "4.2.303.5", "1.2.853.5", "f0475b8e-dfde-4d89-bc61-aed3abb63823");
                        add(eMajorFlavour.C300, "4.2.303.6", "1.2.853.6", "f0475b8e-dfde-4d89-bc61-aed3abb63823");
                        add(eMajorFlavour.C300, "4.2.303.7", "1.2.853.7", "f0475b8e-dfde-4d89-bc61-aed3abb63823");
                        // 4.2.304 has three builds.
                        add(eMajorFlavour.C300, "4.2.304.0", "1.2.854.0", "81378457-0078-4564-94ef-9d56ba73e984");
                        add(eMajorFlavour.C300, "4.2.304.1", "1.2.854.1", "81378457-0078-4564-94ef-9d56ba73e984");
                        add(eMajorFlavour.C300, "4.2.304.2", "1.2.854.2", "81378457-0078-4564-94ef-9d56ba73e984");
                        add(eMajorFlavour.C300, "4.2.305.0", "1.2.855.0", "c4c6000c-dca2-433e-941b-930190df8cd7");
                        add(eMajorFlavour.C300, "4.2.306.0", "1.2.856.0", "b7e383c7-5356-4592-a937-22ab99e21a43");
                        add(eMajorFlavour.C300, "4.2.306.1", "1.2.856.1", "b7e383c7-5356-4592-a937-22ab99e21a43");
                        add(eMajorFlavour.C300, "4.2.306.2", "1.2.856.2", "b7e383c7-5356-4592-a937-22ab99e21a43");
                        add(eMajorFlavour.C300, "4.2.306.3", "1.2.856.3", "b7e383c7-5356-4592-a937-22ab99e21a43");
                        // 4.2.307 has ten builds.
                        add(eMajorFlavour.C300, "4.2.307.0", "1.2.857.0", "58c1bd57-8f4c-4219-96af-06b52786f5c3");
                        add(eMajorFlavour.C300, "4.2.307.1", "1.2.857.1", "58c1bd57-8f4c-4219-96af-06b52786f5c3");
                        add(eMajorFlavour.C300, "4.2.307.2", "1.2.857.2", "58c1bd57-8f4c-4219-96af-06b52786f5c3");
                        add(eMajorFlavour.C300, "4.2.307.3", "1.2.857.3", "58c1bd57-8f4c-4219-96af-06b52786f5c3");
                        add(eMajorFlavour.C300, "4.2.307.4", "1.2.857.4", "58c1bd57-8f4c-4219-96af-06b52786f5c3");
                        add(eMajorFlavour.C300, "4.2.307.5", "1.2.857.5", "58c1bd57-8f4c-4219-96af-06b52786f5c3");
                        add(eMajorFlavour.C300, "4.2.307.6", "1.2.857.6", "58c1bd57-8f4c-4219-96af-06b52786f5c3");
                        add(eMajorFlavour.C300, "4.2.307.7", "1.2.857.7", "58c1bd57-8f4c-4219-96af-06b52786f5c3");
                        add(eMajorFlavour.C300, "4.2.307.8", "1.2.857.8", "58c1bd57-8f4c-4219-96af-06b52786f5c3");
                        add(eMajorFlavour.C300, "4.2.307.9", "1.2.857.9", "58c1bd57-8f4c-4219-96af-06b52786f5c3");
                        // 4.2.308 has twelve builds.
                        add(eMajorFlavour.C300, "4.2.308.0", "1.2.858.0", "00496b23-42fc-403d-a92d-934921304cec");
                        add(eMajorFlavour.C300, "4.2.308.1", "1.2.858.1", "00496b23-42fc-403d-a92d-934921304cec");
                        add(eMajorFlavour.C300, "4.2.308.2", "1.2.858.2", "00496b23-42fc-403d-a92d-934921304cec");
                        add(eMajorFlavour.C300, "4.2.308.3", "1.2.858.3", "00496b23-42fc-403d-a92d-934921304cec");
                        add(eMajorFlavour.C300, "4.2.308.4", "1.2.858.4", "00496b23-42fc-403d-a92d-934921304cec");
                        add(eMajorFlavour.C300, "4.2.308.5", "1.2.858.5", "00496b23-42fc-403d-a92d-934921304cec");
                        add(eMajorFlavour.C300, "4.2.308.6", "1.2.858.6", "00496b23-42fc-403d-a92d-934921304cec");
                        add(eMajorFlavour.C300, "4.2.308.7", "1.2.858.7", "00496b23-42fc-403d-a92d-934921304cec");
                        add(eMajorFlavour.C300, "4.2.308.8", "1.2.858.8", "00496b23-42fc-403d-a92d-934921304cec");
                        add(eMajorFlavour.C300, "4.2.308.9", "1.2.858.9", "00496b23-42fc-403d-a92d-934921304cec");
                        add(eMajorFlavour.C300, "4.2.308.10", "1.2.858.10", "00496b23-42fc-403d-a92d-934921304cec");
                        add(eMajorFlavour.C300, "4.2.308.11", "1.2.858.11", "00496b23-42fc-403d-a92d-934921304cec");
                        // 4.2.309 has twelve builds.
                        add(eMajorFlavour.C300, "4.2.309.0", "1.2.859.0", "d302f742-5f3d-42aa-af0e-887be57980bf");
                        add(eMajorFlavour.C300, "4.2.309.1", "1.2.859.1", "d302f742-5f3d-42aa-af0e-887be57980bf");
                        add(eMajorFlavour.C300, "4.2.309.2", "1.2.859.2", "d302f742-5f3d-42aa-af0e-887be57980bf");
                        add(eMajorFlavour.C300, "4.2.309.3", "1.2.859.3", "d302f742-5f3d-42aa-af0e-887be57980bf");
                        add(eMajorFlavour.C300, "4.2.309.4", "1.2.859.4", "d302f742-5f3d-42aa-af0e-887be57980bf");
                        add(eMajorFlavour.C300, "4.2.309.5", "1.2.859.5", "d302f742-5f3d-42aa-af0e-887be57980bf");
                        add(eMajorFlavour.C300, "4.2.309.6", "1.2.859.6", "d302f742-5f3d-42aa-af0e-887be57980bf");
                        add(eMajorFlavour.C300, "4.2.309.7", "1.2.859.7", "d302f742-5f3d-42aa-af0e-887be57980bf");
                        add(eMajorFlavour.C300, "4.2.309.8", "1.2.859.8", "d302f742-5f3d-42aa-af0e-887be57980bf");
                        add(eMajorFlavour.C300, "4.2.309.9", "1.2.859.9", "d302f742-5f3d-42aa-af0e-887be57980bf");
                        add(eMajorFlavour.C300, "4.2.309.10", "1.2.859.10", "d302f742-5f3d-42aa-af0e-887be57980bf");
                        add(eMajorFlavour.C300, "4.2.309.11", "1.2.859.11", "d302f742-5f3d-42aa-af0e-887be57980bf");
                        // 4.2.310 has twenty-eight builds, .0 to .27, the longest line on the 1.2
                        // core.
                        add(eMajorFlavour.C300, "4.2.310.0", "1.2.860.0", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.1", "1.2.860.1", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.2", "1.2.860.2", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.3", "1.2.860.3", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.4", "1.2.860.4", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.5", "1.2.860.5", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.6", "1.2.860.6", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.7", "1.2.860.7", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.8", "1.2.860.8", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.9", "1.2.860.9", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.10", "1.2.860.10", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.11", "1.2.860.11", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.12", "1.2.860.12", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.13", "1.2.860.13", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.14", "1.2.860.14", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.15", "1.2.860.15", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.16", "1.2.860.16", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.17", "1.2.860.17", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.18", "1.2.860.18", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.19", "1.2.860.19", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.20", "1.2.860.20", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.21", "1.2.860.21", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.22", "1.2.860.22", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.23", "1.2.860.23", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.24", "1.2.860.24", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.25", "1.2.860.25", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.26", "1.2.860.26", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.310.27", "1.2.860.27", "34d4ff75-3928-4dc6-9217-84006947c245");
                        add(eMajorFlavour.C300, "4.2.311.0", "1.2.861.0", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.1", "1.2.861.1", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.2", "1.2.861.1", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        // From this entry on, the core moves to the 1.3 line while the product
                        // stays on 4.2.311. The core column need not follow the product build
                        // number.
                        add(eMajorFlavour.C300, "4.2.311.3", "1.3.862.5", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.4", "1.3.862.6", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.5", "1.3.862.7", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.6", "1.3.862.8", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.7", "1.3.862.9", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.8", "1.3.862.10", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.9", "1.3.862.11", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.10", "1.3.862.12", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.11", "1.3.862.13", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.12", "1.3.862.14", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.13", "1.3.862.15", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.14", "1.3.862.16", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.15", "1.3.862.17", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.16", "1.3.862.18", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.17", "1.3.862.19", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.18", "1.3.862.20", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.19", "1.3.862.21", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.20", "1.3.862.22", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.21", "1.3.862.23", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.311.22", "1.3.862.24", "0bf61d1c-d06f-4657-abc5-c82c8aacab18");
                        add(eMajorFlavour.C300, "4.2.312.0", "1.3.863.0", "a8f37753-000f-4415-9479-43b234d55cf6");
                        add(eMajorFlavour.C300, "4.2.312.1", "1.3.863.1", "a8f37753-000f-4415-9479-43b234d55cf6");
                        add(eMajorFlavour.C300, "4.2.312.2", "1.3.863.1", "a8f37753-000f-4415-9479-43b234d55cf6");
                        add(eMajorFlavour.C300, "4.2.312.3", "1.3.863.2", "a8f37753-000f-4415-9479-43b234d55cf6");
                        add(eMajorFlavour.C300, "4.2.312.4", "1.3.863.3", "a8f37753-000f-4415-9479-43b234d55cf6");
                        add(eMajorFlavour.C300, "4.2.312.5", "1.3.863.4", "a8f37753-000f-4415-9479-43b234d55cf6");
                        add(eMajorFlavour.C300, "4.2.312.6", "1.3.863.5", "a8f37753-000f-4415-9479-43b234d55cf6");
                        add(eMajorFlavour.C300, "4.2.312.7", "1.3.863.6", "a8f37753-000f-4415-9479-43b234d55cf6");
                        add(eMajorFlavour.C300, "4.2.312.8", "1.3.863.7", "a8f37753-000f-4415-9479-43b234d55cf6");
                        add(eMajorFlavour.C300, "4.2.312.9", "1.3.863.8", "a8f37753-000f-4415-9479-43b234d55cf6");
                        add(eMajorFlavour.C300, "4.2.312.10", "1.3.863.9", "a8f37753-000f-4415-9479-43b234d55cf6");
                        add(eMajorFlavour.C300, "4.2.312.11", "1.3.863.10", "a8f37753-000f-4415-9479-43b234d55cf6");
                        add(eMajorFlavour.C300, "4.2.312.12", "1.3.863.11", "a8f37753-000f-4415-9479-43b234d55cf6");
                        add(eMajorFlavour.C300, "4.2.312.13", "1.3.863.12", "a8f37753-000f-4415-9479-43b234d55cf6");
                        add(eMajorFlavour.C300, "4.2.312.14", "1.3.863.13", "a8f37753-000f-4415-9479-43b234d55cf6");
                        // 4.2.313 has twenty builds, and its core revision equals the product
                        // revision again.
                        add(eMajorFlavour.C300, "4.2.313.0", "1.3.864.0", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.1", "1.3.864.1", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.2", "1.3.864.2", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.3", "1.3.864.3", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.4", "1.3.864.4", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.5", "1.3.864.5", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.6", "1.3.864.6", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.7", "1.3.864.7", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.8", "1.3.864.8", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.9", "1.3.864.9", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.10", "1.3.864.10", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.11", "1.3.864.11", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.12", "1.3.864.12", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.13", "1.3.864.13", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.14", "1.3.864.14", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.15", "1.3.864.15", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.16", "1.3.864.16", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.17", "1.3.864.17", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.18", "1.3.864.18", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.313.19", "1.3.864.19", "cb5124b4-7f86-4233-b0c6-24f1412cb43b");
                        add(eMajorFlavour.C300, "4.2.314.0", "1.3.865.0", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.1", "1.3.865.1", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.2", "1.3.865.2", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.3", "1.3.865.3", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.4", "1.3.865.4", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.5", "1.3.865.5", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.6", "1.3.865.6", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.7", "1.3.865.7", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.8", "1.3.865.8", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.9", "1.3.865.9", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.10", "1.3.865.10", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.11", "1.3.865.11", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.12", "1.3.865.12", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.13", "1.3.865.13", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.14", "1.3.865.14", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.15", "1.3.865.15", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.16", "1.3.865.16", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.17", "1.3.865.17", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.18", "1.3.865.18", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        add(eMajorFlavour.C300, "4.2.314.19", "1.3.865.19", "e8702089-3cd1-4b3f-8334-846a4afaa59c");
                        // 4.2.315 has eight builds.
                        add(eMajorFlavour.C300, "4.2.315.0", "1.3.866.0", "ec2036f1-14b1-48cd-84fd-a5445524a7a1");
                        add(eMajorFlavour.C300, "4.2.315.1", "1.3.866.1", "ec2036f1-14b1-48cd-84fd-a5445524a7a1");
                        add(eMajorFlavour.C300, "4.2.315.2", "1.3.866.2", "ec2036f1-14b1-48cd-84fd-a5445524a7a1");
                        add(eMajorFlavour.C300, "4.2.315.3", "1.3.866.3", "ec2036f1-14b1-48cd-84fd-a5445524a7a1");
                        add(eMajorFlavour.C300, "4.2.315.4", "1.3.866.4", "ec2036f1-14b1-48cd-84fd-a5445524a7a1");
                        add(eMajorFlavour.C300, "4.2.315.5", "1.3.866.5", "ec2036f1-14b1-48cd-84fd-a5445524a7a1");
                        add(eMajorFlavour.C300, "4.2.315.6", "1.3.866.6", "ec2036f1-14b1-48cd-84fd-a5445524a7a1");
                        add(eMajorFlavour.C300, "4.2.315.7", "1.3.866.7", "ec2036f1-14b1-48cd-84fd-a5445524a7a1");
                        // 4.2.316 has seventeen builds.
                        add(eMajorFlavour.C300, "4.2.316.0", "1.3.867.0", "e2d92169-2bb0-4966-a7b4-35a71cf03691");
                        add(eMajorFlavour.C300, "4.2.316.1", "1.3.867.1", "e2d92169-2bb0-4966-a7b4-35a71cf03691");
                        add(eMajorFlavour.C300, "4.2.316.2", "1.3.867.2", "e2d92169-2bb0-4966-a7b4-35a71cf03691");
                        add(eMajorFlavour.C300, "4.2.316.3", "1.3.867.3", "e2d92169-2bb0-4966-a7b4-35a71cf03691");
                        add(eMajorFlavour.C300, "4.2.316.4", "1.3.867.4", "e2d92169-2bb0-4966-a7b4-35a71cf03691");
                        add(eMajorFlavour.C300, "4.2.316.5", "1.3.867.5", "e2d92169-2bb0-4966-a7b4-35a71cf03691");
                        add(eMajorFlavour.C300, "4.2.316.6", "1.3.867.6", "e2d92169-2bb0-4966-a7b4-35a71cf03691");
                        add(eMajorFlavour.C300, "4.2.316.7", "1.3.867.7", "e2d92169-2bb0-4966-a7b4-35a71cf03691");
                        add(eMajorFlavour.C300, "4.2.316.8", "1.3.867.8", "e2d92169-2bb0-4966-a7b4-35a71cf03691");
                        add(eMajorFlavour.C300, "4.2.316.9", "1.3.867.9", "e2d92169-2bb0-4966-a7b4-35a71cf03691");
                        add(eMajorFlavour.C300, "4.2.316.10", "1.3.867.10", "e2d92169-2bb0-4966-a7b4-35a71cf03691");
                        add(eMajorFlavour.C300, "4.2.316.11", "1.3.867.11", "e2d92169-2bb0-4966-a7b4-35a71cf03691");
                        add(eMajorFlavour.C300, "4.2.316.12", "1.3.867.12", "e2d92169-2bb0-4966-a7b4-35a71cf03691");
                        add(eMajorFlavour.C300, "4.2.316.13", "1.3.867.13", "e2d92169-2bb0-4966-a7b4-35a71cf03691");
                        add(eMajorFlavour.C300, "4.2.316.14", "1.3.867.14", "e2d92169-2bb0-4966-a7b4-35a71cf03691");
                        add(eMajorFlavour.C300, "4.2.316.15", "1.3.867.15", "e2d92169-2bb0-4966-a7b4-35a71cf03691");
                        add(eMajorFlavour.C300, "4.2.316.16", "1.3.867.16", "e2d92169-2bb0-4966-a7b4-35a71cf03691");
                        // 4.2.317 starts on core 1.3.868.
                        add(eMajorFlavour.C300, "4.2.317.0", "1.3.868.0", "f0a56f48-d77f-4749-8f8d-cc6877cb573a");
                        add(eMajorFlavour.C300, "4.2.317.1", "1.3.868.1", "f0a56f48-d77f-4749-8f8d-cc6877cb573a");
                        add(eMajorFlavour.C300, "4.2.317.2", "1.3.868.2", "f0a56f48-d77f-4749-8f8d-cc6877cb573a");
                        add(eMajorFlavour.C300, "4.2.317.3", "1.3.868.3", "f0a56f48-d77f-4749-8f8d-cc6877cb573a");
                        add(eMajorFlavour.C300, "4.2.317.4", "1.3.868.4", "f0a56f48-d77f-4749-8f8d-cc6877cb573a");
                        add(eMajorFlavour.C300, "4.2.317.5", "1.3.868.5", "f0a56f48-d77f-4749-8f8d-cc6877cb573a");
                        add(eMajorFlavour.C300, "4.2.317.6", "1.3.869.0", "f0a56f48-d77f-4749-8f8d-cc6877cb573a");
                        add(eMajorFlavour.C300, "4.2.317.7", "1.3.869.1", "f0a56f48-d77f-4749-8f8d-cc6877cb573a");
                        add(eMajorFlavour.C300, "4.2.317.8", "1.3.869.2", "f0a56f48-d77f-4749-8f8d-cc6877cb573a");
                        add(eMajorFlavour.C300, "4.2.317.9", "1.3.869.3", "f0a56f48-d77f-4749-8f8d-cc6877cb573a");
                        add(eMajorFlavour.C300, "4.2.317.10", "1.3.869.4", "f0a56f48-d77f-4749-8f8d-cc6877cb573a");
                        add(eMajorFlavour.C300, "4.2.317.11", "1.3.869.5", "f0a56f48-d77f-4749-8f8d-cc6877cb573a");
                        add(eMajorFlavour.C300, "4.2.317.12", "1.3.869.6", "f0a56f48-d77f-4749-8f8d-cc6877cb573a");
                        // 4.2.318 has twenty-nine builds, .0 to .28.
                        add(eMajorFlavour.C300, "4.2.318.0", "1.3.870.0", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.1", "1.3.870.1", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.2", "1.3.870.2", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.3", "1.3.870.3", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.4", "1.3.870.4", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.5", "1.3.870.5", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.6", "1.3.870.6", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.7", "1.3.870.7", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.8", "1.3.870.8", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.9", "1.3.870.9", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.10", "1.3.870.10", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.11", "1.3.870.11", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.12", "1.3.870.12", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.13", "1.3.870.13", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.14", "1.3.870.14", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.15", "1.3.870.15", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.16", "1.3.870.16", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.17", "1.3.870.17", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.18", "1.3.870.18", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.19", "1.3.870.19", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.20", "1.3.870.20", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.21", "1.3.870.21", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.22", "1.3.870.22", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.23", "1.3.870.23", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.24", "1.3.870.24", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.25", "1.3.870.25", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.26", "1.3.870.26", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.27", "1.3.870.27", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        add(eMajorFlavour.C300, "4.2.318.28", "1.3.870.28", "b44568a6-4805-493c-93cb-b5c6a86dc8e9");
                        // 4.2.319 has fifteen builds.
                        add(eMajorFlavour.C300, "4.2.319.0", "1.3.871.0", "30feed80-0a03-4d52-aee9-4e30b3b5b261");
                        add(eMajorFlavour.C300, "4.2.319.1", "1.3.871.1", "30feed80-0a03-4d52-aee9-4e30b3b5b261");
                        add(eMajorFlavour.C300, "4.2.319.2", "1.3.871.2", "30feed80-0a03-4d52-aee9-4e30b3b5b261");
                        add(eMajorFlavour.C300, "4.2.319.3", "1.3.871.3", "30feed80-0a03-4d52-aee9-4e30b3b5b261");
                        add(eMajorFlavour.C300, "4.2.319.4", "1.3.871.4", "30feed80-0a03-4d52-aee9-4e30b3b5b261");
                        add(eMajorFlavour.C300, "4.2.319.5", "1.3.871.5", "30feed80-0a03-4d52-aee9-4e30b3b5b261");
                        add(eMajorFlavour.C300, "4.2.319.6", "1.3.871.6", "30feed80-0a03-4d52-aee9-4e30b3b5b261");
                        add(eMajorFlavour.C300, "4.2.319.7", "1.3.871.7", "30feed80-0a03-4d52-aee9-4e30b3b5b261");
                        add(eMajorFlavour.C300, "4.2.319.8", "1.3.871.8", "30feed80-0a03-4d52-aee9-4e30b3b5b261");
                        add(eMajorFlavour.C300, "4.2.319.9", "1.3.871.9", "30feed80-0a03-4d52-aee9-4e30b3b5b261");
                        add(eMajorFlavour.C300, "4.2.319.10", "1.3.871.10", "30feed80-0a03-4d52-aee9-4e30b3b5b261");
                        add(eMajorFlavour.C300, "4.2.319.11", "1.3.871.11", "30feed80-0a03-4d52-aee9-4e30b3b5b261");
                        add(eMajorFlavour.C300, "4.2.319.12", "1.3.871.12", "30feed80-0a03-4d52-aee9-4e30b3b5b261");
                        add(eMajorFlavour.C300, "4.2.319.13", "1.3.871.13", "30feed80-0a03-4d52-aee9-4e30b3b5b261");
                        add(eMajorFlavour.C300, "4.2.319.14", "1.3.871.14", "30feed80-0a03-4d52-aee9-4e30b3b5b261");
                        add(eMajorFlavour.C300, "4.2.320.0", "1.3.872.0", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.1", "1.3.872.1", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.2", "1.3.872.2", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.3", "1.3.872.3", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.4", "1.3.872.4", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.5", "1.3.872.5", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.6", "1.3.872.6", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.7", "1.3.872.7", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.8", "1.3.872.8", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.9", "1.3.872.9", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.10", "1.3.872.10", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.11", "1.3.872.11", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.12", "1.3.872.12", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.13", "1.3.872.13", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.14", "1.3.872.14", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.15", "1.3.872.15", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.16", "1.3.872.16", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.17", "1.3.872.17", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.18", "1.3.872.18", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        add(eMajorFlavour.C300, "4.2.320.19", "1.3.872.19", "1053314f-4633-4ec5-8659-90d0b52991cf");
                        // 4.2.321 has four builds.
                        add(eMajorFlavour.C300, "4.2.321.0", "1.3.873.0", "90214412-4bfc-4a8d-b6ff-9f43b24ea70e");
                        add(eMajorFlavour.C300, "4.2.321.1", "1.3.873.1", "90214412-4bfc-4a8d-b6ff-9f43b24ea70e");
                        add(eMajorFlavour.C300, "4.2.321.2", "1.3.873.2", "90214412-4bfc-4a8d-b6ff-9f43b24ea70e");
                        add(eMajorFlavour.C300, "4.2.321.3", "1.3.873.3", "90214412-4bfc-4a8d-b6ff-9f43b24ea70e");
                        // 4.2.322 has seven builds.
                        add(eMajorFlavour.C300, "4.2.322.0", "1.3.874.0", "7137490b-0e10-4729-8768-467ee0e0b733");
                        add(eMajorFlavour.C300, "4.2.322.1", "1.3.874.1", "7137490b-0e10-4729-8768-467ee0e0b733");
                        add(eMajorFlavour.C300, "4.2.322.2", "1.3.874.2", "7137490b-0e10-4729-8768-467ee0e0b733");
                        add(eMajorFlavour.C300, "4.2.322.3", "1.3.874.3", "7137490b-0e10-4729-8768-467ee0e0b733");
                        add(eMajorFlavour.C300, "4.2.322.4", "1.3.874.4", "7137490b-0e10-4729-8768-467ee0e0b733");
                        add(eMajorFlavour.C300, "4.2.322.5", "1.3.874.5", "7137490b-0e10-4729-8768-467ee0e0b733");
                        add(eMajorFlavour.C300, "4.2.322.6", "1.3.874.6", "7137490b-0e10-4729-8768-467ee0e0b733");
                        add(eMajorFlavour.C300, "4.2.323.0", "1.3.875.0", "dec6ca92-a9a7-47a7-a321-e9b7d9b8e7cd");
                        // 4.2.324 starts on 1.3.876.
                        add(eMajorFlavour.C300, "4.2.324.0", "1.3.876.0", "4d805079-1b86-4780-a8a6-721edbe51d3a");
                        add(eMajorFlavour.C300, "4.2.324.1", "1.3.876.1", "4d805079-1b86-4780-a8a6-721edbe51d3a");
                        add(eMajorFlavour.C300, "4.2.324.2", "1.3.876.2", "4d805079-1b86-4780-a8a6-721edbe51d3a");
                        add(eMajorFlavour.C300, "4.2.324.3", "1.3.876.3", "4d805079-1b86-4780-a8a6-721edbe51d3a");
                        add(eMajorFlavour.C300, "4.2.324.4", "1.3.876.4", "4d805079-1b86-4780-a8a6-721edbe51d3a");
                        add(eMajorFlavour.C300, "4.2.324.5", "1.3.877.0", "4d805079-1b86-4780-a8a6-721edbe51d3a");
                        add(eMajorFlavour.C300, "4.2.324.6", "1.3.878.0", "4d805079-1b86-4780-a8a6-721edbe51d3a");
                        add(eMajorFlavour.C300, "4.2.324.7", "1.3.879.0", "4d805079-1b86-4780-a8a6-721edbe51d3a");
                        add(eMajorFlavour.C300, "4.2.325.0", "1.3.880.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.2", "1.3.894.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.3", "1.3.895.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.4", "1.3.899.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.5", "1.3.907.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.6", "1.3.907.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.7", "1.3.921.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.8", "1.3.922.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.9", "1.3.928.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.10", "1.3.929.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.11", "1.3.930.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.12", "1.3.932.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.13", "1.3.933.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.14", "1.3.934.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.15", "1.3.935.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.16", "1.3.940.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.17", "1.3.941.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.18", "1.3.943.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.325.19", "1.3.944.0", "901fb6e2-4135-41c0-b53f-74566503f3a1");
                        add(eMajorFlavour.C300, "4.2.326.0", "1.3.945.0", "7dc695c4-73f5-4306-93e4-5eac70e3e623");
                        add(eMajorFlavour.C300, "4.2.326.1", "1.3.946.1", "7dc695c4-73f5-4306-93e4-5eac70e3e623");
                        add(eMajorFlavour.C300, "4.2.326.2", "1.3.946.2", "7dc695c4-73f5-4306-93e4-5eac70e3e623");
                        add(eMajorFlavour.C300, "4.2.326.3", "1.3.946.3", "7dc695c4-73f5-4306-93e4-5eac70e3e623");
                        add(eMajorFlavour.C300, "4.2.326.4", "1.3.946.4", "7dc695c4-73f5-4306-93e4-5eac70e3e623");
                        add(eMajorFlavour.C300, "4.2.326.5", "1.3.946.5", "7dc695c4-73f5-4306-93e4-5eac70e3e623");
                        add(eMajorFlavour.C300, "4.2.326.6", "1.3.946.6", "7dc695c4-73f5-4306-93e4-5eac70e3e623");
                        add(eMajorFlavour.C300, "4.2.326.7", "1.3.946.7", "7dc695c4-73f5-4306-93e4-5eac70e3e623");
                        add(eMajorFlavour.C300, "4.2.326.8", "1.3.946.8", "7dc695c4-73f5-4306-93e4-5eac70e3e623");
                        add(eMajorFlavour.C300, "4.2.326.9", "1.3.946.9", "7dc695c4-73f5-4306-93e4-5eac70e3e623");
                        add(eMajorFlavour.C300, "4.2.327.0", "1.3.947.0", "3dc2ea1c-39cf-43f0-b4a5-063a420892f9");
                        add(eMajorFlavour.C300, "4.2.327.1", "1.3.948.0", "3dc2ea1c-39cf-43f0-b4a5-063a420892f9");
                        add(eMajorFlavour.C300, "4.2.327.2", "1.3.948.0", "3dc2ea1c-39cf-43f0-b4a5-063a420892f9");
                        // 4.2.328 has one build.
                        add(eMajorFlavour.C300, "4.2.328.0", "1.3.949.0", "95047b84-af6d-4acf-8c6c-32e443479295");
                        // 4.2.329 opens on 1.3.950.0.
                        add(eMajorFlavour.C300, "4.2.329.0", "1.3.950.0", "affcb84c-8699-4292-9161-3618d1a29fd2");
                        add(eMajorFlavour.C300, "4.2.329.1", "1.3.950.1", "affcb84c-8699-4292-9161-3618d1a29fd2");
                        add(eMajorFlavour.C300, "4.2.329.2", "1.3.952.0", "affcb84c-8699-4292-9161-3618d1a29fd2");
                        add(eMajorFlavour.C300, "4.2.329.3", "1.3.953.0", "affcb84c-8699-4292-9161-3618d1a29fd2");
                        add(eMajorFlavour.C300, "4.2.329.4", "1.3.954.0", "affcb84c-8699-4292-9161-3618d1a29fd2");
                        add(eMajorFlavour.C300, "4.2.329.5", "1.3.955.0", "affcb84c-8699-4292-9161-3618d1a29fd2");
                        add(eMajorFlavour.C300, "4.2.329.6", "1.3.956.0", "affcb84c-8699-4292-9161-3618d1a29fd2");
                        add(eMajorFlavour.C300, "4.2.329.7", "1.3.957.0", "affcb84c-8699-4292-9161-3618d1a29fd2");
                        add(eMajorFlavour.C300, "4.2.330.0", "1.3.958.0", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.1", "1.3.960.0", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.2", "1.3.960.1", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.3", "1.3.960.2", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.4", "1.3.960.3", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.5", "1.3.960.4", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.6", "1.3.960.5", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.7", "1.3.960.6", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.8", "1.3.960.7", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.9", "1.3.960.8", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.10", "1.3.960.10", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.11", "1.3.960.11", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.12", "1.3.960.12", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.13", "1.3.960.13", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.14", "1.3.960.14", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.15", "1.3.960.15", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.16", "1.3.960.16", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.17", "1.3.960.17", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.18", "1.3.960.18", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        add(eMajorFlavour.C300, "4.2.330.19", "1.3.960.19", "91e36f82-ca9e-4d02-acba-164a119634cb");
                        // 4.2.331 has thirteen builds.
                        add(eMajorFlavour.C300, "4.2.331.0", "1.3.961.0", "5c4566ad-311e-4c1d-bfb2-77603574fe06");
                        add(eMajorFlavour.C300, "4.2.331.1", "1.3.961.1", "5c4566ad-311e-4c1d-bfb2-77603574fe06");
                        add(eMajorFlavour.C300, "4.2.331.2", "1.3.961.2", "5c4566ad-311e-4c1d-bfb2-77603574fe06");
                        add(eMajorFlavour.C300, "4.2.331.3", "1.3.961.3", "5c4566ad-311e-4c1d-bfb2-77603574fe06");
                        add(eMajorFlavour.C300, "4.2.331.4", "1.3.961.4", "5c4566ad-311e-4c1d-bfb2-77603574fe06");
                        add(eMajorFlavour.C300, "4.2.331.5", "1.3.961.5", "5c4566ad-311e-4c1d-bfb2-77603574fe06");
                        add(eMajorFlavour.C300, "4.2.331.6", "1.3.961.6", "5c4566ad-311e-4c1d-bfb2-77603574fe06");
                        add(eMajorFlavour.C300, "4.2.331.7", "1.3.961.7", "5c4566ad-311e-4c1d-bfb2-77603574fe06");
                        add(eMajorFlavour.C300, "4.2.331.8", "1.3.961.8", "5c4566ad-311e-4c1d-bfb2-77603574fe06");
                        add(eMajorFlavour.C300, "4.2.331.9", "1.3.961.9", "5c4566ad-311e-4c1d-bfb2-77603574fe06");
                        add(eMajorFlavour.C300, "4.2.331.10", "1.3.961.10", "5c4566ad-311e-4c1d-bfb2-77603574fe06");
                        add(eMajorFlavour.C300, "4.2.331.11", "1.3.961.11", "5c4566ad-311e-4c1d-bfb2-77603574fe06");
                        add(eMajorFlavour.C300, "4.2.331.12", "1.3.961.12", "5c4566ad-311e-4c1d-bfb2-77603574fe06");
                        add(eMajorFlavour.C300, "4.2.332.0", "1.3.962.0", "0d25e132-7902-499e-baac-c5902e340ca3");
                        // 4.2.333 has seventeen builds.
                        add(eMajorFlavour.C300, "4.2.333.0", "1.3.963.0", "f3d31da0-3bae-46db-b54e-caa507214acc");
                        add(eMajorFlavour.C300, "4.2.333.1", "1.3.963.1", "f3d31da0-3bae-46db-b54e-caa507214acc");
                        add(eMajorFlavour.C300, "4.2.333.2", "1.3.963.2", "f3d31da0-3bae-46db-b54e-caa507214acc");
                        add(eMajorFlavour.C300, "4.2.333.3", "1.3.963.3", "f3d31da0-3bae-46db-b54e-caa507214acc");
                        add(eMajorFlavour.C300, "4.2.333.4", "1.3.963.4", "f3d31da0-3bae-46db-b54e-caa507214acc");
                        add(eMajorFlavour.C300, "4.2.333.5", "1.3.963.5", "f3d31da0-3bae-46db-b54e-caa507214acc");
                        add(eMajorFlavour.C300, "4.2.333.6", "1.3.963.6", "f3d31da0-3bae-46db-b54e-caa507214acc");
                        add(eMajorFlavour.C300, "4.2.333.7", "1.3.963.7", "f3d31da0-3bae-46db-b54e-caa507214acc");
                        add(eMajorFlavour.C300, "4.2.333.8", "1.3.963.8", "f3d31da0-3bae-46db-b54e-caa507214acc");
                        add(eMajorFlavour.C300, "4.2.333.9", "1.3.963.9", "f3d31da0-3bae-46db-b54e-caa507214acc");
                        add(eMajorFlavour.C300, "4.2.333.10", "1.3.963.10", "f3d31da0-3bae-46db-b54e-caa507214acc");
                        add(eMajorFlavour.C300, "4.2.333.11", "1.3.963.11", "f3d31da0-3bae-46db-b54e-caa507214acc");
                        add(eMajorFlavour.C300, "4.2.333.12", "1.3.963.12", "f3d31da0-3bae-46db-b54e-caa507214acc");
                        add(eMajorFlavour.C300, "4.2.333.13", "1.3.963.13", "f3d31da0-3bae-46db-b54e-caa507214acc");
                        add(eMajorFlavour.C300, "4.2.333.14", "1.3.963.14", "f3d31da0-3bae-46db-b54e-caa507214acc");
                        add(eMajorFlavour.C300, "4.2.333.15", "1.3.963.15", "f3d31da0-3bae-46db-b54e-caa507214acc");
                        add(eMajorFlavour.C300, "4.2.333.16", "1.3.963.16", "f3d31da0-3bae-46db-b54e-caa507214acc");
                        add(eMajorFlavour.C300, "4.2.334.0", "1.3.964.0", "678afbae-fa98-42b1-8215-aa6f53866f70");
                        add(eMajorFlavour.C300, "4.2.334.1", "1.3.964.1", "678afbae-fa98-42b1-8215-aa6f53866f70");
                        add(eMajorFlavour.C300, "4.2.334.2", "1.3.964.2", "678afbae-fa98-42b1-8215-aa6f53866f70");
                        add(eMajorFlavour.C300, "4.2.334.3", "1.3.964.3", "678afbae-fa98-42b1-8215-aa6f53866f70");
                        add(eMajorFlavour.C300, "4.2.334.4", "1.3.964.4", "678afbae-fa98-42b1-8215-aa6f53866f70");
                        add(eMajorFlavour.C300, "4.2.334.5", "1.3.964.5", "678afbae-fa98-42b1-8215-aa6f53866f70");
                        add(eMajorFlavour.C300, "4.2.334.6", "1.3.964.6", "678afbae-fa98-42b1-8215-aa6f53866f70");
                        // 4.2.335 has two builds.
                        add(eMajorFlavour.C300, "4.2.335.0", "1.3.965.0", "c275e325-b413-4c18-9940-caf6a5529361");
                        add(eMajorFlavour.C300, "4.2.335.1", "1.3.965.1", "c275e325-b413-4c18-9940-caf6a5529361");
                        // 4.2.336 has four builds.
                        add(eMajorFlavour.C300, "4.2.336.0", "1.3.966.0", "32d70e12-5d28-4503-bfac-bef6a3f81a68");
                        add(eMajorFlavour.C300, "4.2.336.1", "1.3.966.1", "32d70e12-5d28-4503-bfac-bef6a3f81a68");
                        add(eMajorFlavour.C300, "4.2.336.2", "1.3.966.2", "32d70e12-5d28-4503-bfac-bef6a3f81a68");
                        add(eMajorFlavour.C300, "4.2.336.3", "1.3.966.3", "32d70e12-5d28-4503-bfac-bef6a3f81a68");
                        // 4.2.337 has one build.
                        add(eMajorFlavour.C300, "4.2.337.0", "1.3.967.0", "cad121ed-53c6-4a8a-a6e7-667ebd865e3f");
                        // 4.2.338 has twenty-five builds, .0 to .24.
                        add(eMajorFlavour.C300, "4.2.338.0", "1.3.968.0", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.1", "1.3.968.1", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.2", "1.3.968.2", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.3", "1.3.968.3", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.4", "1.3.968.4", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.5", "1.3.968.5", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.6", "1.3.968.6", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.7", "1.3.968.7", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.8", "1.3.968.8", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.9", "1.3.968.9", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.10", "1.3.968.10", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.11", "1.3.968.11", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.12", "1.3.968.12", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.13", "1.3.968.13", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.14", "1.3.968.14", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.15", "1.3.968.15", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.16", "1.3.968.16", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.17", "1.3.968.17", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.18", "1.3.968.18", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.19", "1.3.968.19", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.20", "1.3.968.20", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.21", "1.3.968.21", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.22", "1.3.968.22", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.23", "1.3.968.23", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        add(eMajorFlavour.C300, "4.2.338.24", "1.3.968.24", "0f7f0b9b-78f9-459a-9b82-d82004c354d2");
                        // 4.2.339 has forty-seven builds, .0 to .46, the longest C300 minor line
                        // in the register.
                        add(eMajorFlavour.C300, "4.2.339.0", "1.3.969.0", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.1", "1.3.969.1", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.2", "1.3.969.2", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.3", "1.3.969.3", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.4", "1.3.969.4", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.5", "1.3.969.5", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.6", "1.3.969.6", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.7", "1.3.969.7", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.8", "1.3.969.8", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.9", "1.3.969.9", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.10", "1.3.969.10", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.11", "1.3.969.11", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.12", "1.3.969.12", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.13", "1.3.969.13", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.14", "1.3.969.14", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.15", "1.3.969.15", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.16", "1.3.969.16", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.17", "1.3.969.17", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.18", "1.3.969.18", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.19", "1.3.969.19", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.20", "1.3.969.20", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.21", "1.3.969.21", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.22", "1.3.969.22", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.23", "1.3.969.23", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.24", "1.3.969.24", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.25", "1.3.969.25", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.26", "1.3.969.26", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.27", "1.3.969.27", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.28", "1.3.969.28", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.29", "1.3.969.29", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.30", "1.3.969.30", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.31", "1.3.969.31", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.32", "1.3.969.32", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.33", "1.3.969.33", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.34", "1.3.969.34", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.35", "1.3.969.35", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.36", "1.3.969.36", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.37", "1.3.969.37", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.38", "1.3.969.38", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.39", "1.3.969.39", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.40", "1.3.969.40", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.41", "1.3.969.41", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.42", "1.3.969.42", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.43", "1.3.969.43", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.44", "1.3.969.44", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.45", "1.3.969.45", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        add(eMajorFlavour.C300, "4.2.339.46", "1.3.969.46", "9559ad04-292c-45cc-bd73-c00a8b4af643");
                        // 4.2.340 has one build.
                        add(eMajorFlavour.C300, "4.2.340.0", "1.3.970.0", "68f24e97-0c5c-481a-b250-89fbe12c1296");
                        // 4.2.341 has thirty builds.
                        add(eMajorFlavour.C300, "4.2.341.0", "1.3.971.0", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.1", "1.3.971.1", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.2", "1.3.971.2", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.3", "1.3.971.3", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.4", "1.3.971.4", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.5", "1.3.971.5", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.6", "1.3.971.6", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.7", "1.3.971.7", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.8", "1.3.971.8", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.9", "1.3.971.9", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.10", "1.3.971.10", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.11", "1.3.971.11", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.12", "1.3.971.12", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.13", "1.3.971.13", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.14", "1.3.971.14", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.15", "1.3.971.15", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.16", "1.3.971.16", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.17", "1.3.971.17", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.18", "1.3.971.18", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.19", "1.3.971.19", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.20", "1.3.971.20", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.21", "1.3.971.21", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.22", "1.3.971.22", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.23", "1.3.971.23", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.24", "1.3.971.24", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.25", "1.3.971.25", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.26", "1.3.971.26", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.27", "1.3.971.27", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.28", "1.3.971.28", "984417e0-11ca-4673-89f3-c0509c256a07");
                        add(eMajorFlavour.C300, "4.2.341.29", "1.3.971.29", "984417e0-11ca-4673-89f3-c0509c256a07");
                        // 4.2.342 starts on 1.3.972.0.
                        add(eMajorFlavour.C300, "4.2.342.0", "1.3.972.0", "6deadd7c-8b4f-481d-9e2b-6206692e6b77");
                        add(eMajorFlavour.C300, "4.2.342.1", "1.3.972.1", "6deadd7c-8b4f-481d-9e2b-6206692e6b77");
                        add(eMajorFlavour.C300, "4.2.342.2", "1.3.972.2", "6deadd7c-8b4f-481d-9e2b-6206692e6b77");
                        add(eMajorFlavour.C300, "4.2.342.3", "1.3.972.3", "6deadd7c-8b4f-481d-9e2b-6206692e6b77");


                        add(eMajorFlavour.C300, "4.2.342.4", "1.3.972.4", "6deadd7c-8b4f-481d-9e2b-6206692e6b77");
                        add(eMajorFlavour.C300, "4.2.342.5", "1.3.972.5", "6deadd7c-8b4f-481d-9e2b-6206692e6b77");
                        add(eMajorFlavour.C300, "4.2.342.6", "1.3.972.6", "6deadd7c-8b4f-481d-9e2b-6206692e6b77");

                        // Booking and Mobile rows pass no install code. That is allowed because
                        // only C300 is listed in productsRequiringHash.
                        add(eMajorFlavour.Booking, "5.0.1.53", "1.3.862.0");
                        add(eMajorFlavour.Booking, "5.0.2.0", "1.3.862.0");
                        add(eMajorFlavour.Booking, "5.0.2.1", "1.3.862.7");
                        add(eMajorFlavour.Booking, "5.0.2.2", "1.3.863.0");
                        add(eMajorFlavour.Booking, "5.0.2.3", "1.3.863.0");
                        add(eMajorFlavour.Booking, "5.0.2.4", "1.3.863.0");
                        add(eMajorFlavour.Booking, "5.0.2.5", "1.3.863.0");
                        add(eMajorFlavour.Booking, "5.0.2.6", "1.3.863.0");
                        add(eMajorFlavour.Booking, "5.0.2.7", "1.3.863.5");
                        add(eMajorFlavour.Booking, "5.2.7.1", "1.3.863.5");
                        add(eMajorFlavour.Booking, "5.2.7.2", "1.3.863.5");
                        add(eMajorFlavour.Booking, "5.2.7.3", "1.3.863.5");
                        add(eMajorFlavour.Booking, "5.2.7.4", "1.3.863.5");
                        add(eMajorFlavour.Booking, "5.2.7.5", "1.3.863.5");
                        add(eMajorFlavour.Booking, "5.2.8.0", "1.3.863.5");
                        add(eMajorFlavour.Booking, "5.2.8.1", "1.3.863.5");
                        add(eMajorFlavour.Booking, "5.2.8.2", "1.3.863.5");
                        add(eMajorFlavour.Booking, "5.2.8.3", "1.3.863.5");
                        add(eMajorFlavour.Booking, "5.2.8.4", "1.3.865.1");
                        add(eMajorFlavour.Booking, "5.2.8.5", "1.3.865.4");
                        add(eMajorFlavour.Booking, "5.2.8.6", "1.3.865.7");
                        add(eMajorFlavour.Booking, "5.2.8.7", "1.3.865.7");
                        add(eMajorFlavour.Booking, "5.2.8.8", "1.3.865.7");
                        add(eMajorFlavour.Booking, "5.2.8.9", "1.3.865.7");
                        add(eMajorFlavour.Booking, "5.2.8.10", "1.3.865.7");
                        add(eMajorFlavour.Booking, "5.2.8.11", "1.3.865.7");
                        add(eMajorFlavour.Booking, "5.2.8.12", "1.3.865.7");
                        add(eMajorFlavour.Booking, "5.2.8.13", "1.3.865.7");
                        add(eMajorFlavour.Booking, "5.2.8.14", "1.3.865.8");
                        add(eMajorFlavour.Booking, "5.2.8.15", "1.3.865.9");
                        add(eMajorFlavour.Booking, "5.2.8.16", "1.3.865.11");
                        add(eMajorFlavour.Booking, "5.2.8.17", "1.3.865.11");
                        add(eMajorFlavour.Booking, "5.2.8.18", "1.3.865.11");
                        add(eMajorFlavour.Booking, "5.2.8.19", "1.3.865.11");
                        add(eMajorFlavour.Booking, "5.2.8.20", "1.3.865.14");
                        add(eMajorFlavour.Booking, "5.2.8.21", "1.3.865.14");
                        add(eMajorFlavour.Booking, "5.2.8.22", "1.3.865.15");
                        add(eMajorFlavour.Booking, "5.3.0.0", "1.3.865.17");
                        add(eMajorFlavour.Booking, "5.3.0.1", "1.3.865.17");
                        add(eMajorFlavour.Booking, "5.3.0.2", "1.3.865.19");
                        add(eMajorFlavour.Booking, "5.3.0.3", "1.3.865.19");
                        add(eMajorFlavour.Booking, "5.3.0.4", "1.3.865.19");
                        add(eMajorFlavour.Booking, "5.3.0.5", "1.3.865.19");
                        add(eMajorFlavour.Booking, "5.3.6.0", "1.3.866.2");
                        add(eMajorFlavour.Booking, "5.3.6.1", "1.3.866.3");
                        add(eMajorFlavour.Booking, "5.3.6.2", "1.3.866.4");
                        add(eMajorFlavour.Booking, "5.3.6.3", "1.3.866.4");
                        add(eMajorFlavour.Booking, "5.3.6.4", "1.3.866.4");
                        add(eMajorFlavour.Booking, "5.3.6.5", "1.3.867.0");
                        add(eMajorFlavour.Booking, "5.3.6.6", "1.3.867.2");
                        add(eMajorFlavour.Booking, "5.3.6.7", "1.3.867.2");
                        add(eMajorFlavour.Booking, "5.3.6.8", "1.3.867.2");
                        add(eMajorFlavour.Booking, "5.3.6.9", "1.3.867.5");
                        add(eMajorFlavour.Booking, "5.3.6.10", "1.3.867.6");
                        add(eMajorFlavour.Booking, "5.3.6.11", "1.3.867.11");
                        add(eMajorFlavour.Booking, "5.3.6.12", "1.3.867.11");
                        add(eMajorFlavour.Booking, "5.3.6.13", "1.3.867.12");
                        add(eMajorFlavour.Booking, "5.3.6.14", "1.3.869.1");
                        add(eMajorFlavour.Booking, "5.3.317.0", "1.3.869.1");
                        add(eMajorFlavour.Booking, "5.3.317.1", "1.3.869.2");
                        add(eMajorFlavour.Booking, "5.3.317.2", "1.3.869.4");
                        add(eMajorFlavour.Booking, "5.3.317.3", "1.3.869.4");
                        add(eMajorFlavour.Booking, "5.3.317.4", "1.3.869.8");
                        add(eMajorFlavour.Booking, "5.3.317.5", "1.3.869.8");
                        add(eMajorFlavour.Booking, "5.3.317.6", "1.3.869.8");
                        add(eMajorFlavour.Booking, "5.3.317.7", "1.3.869.8");
                        add(eMajorFlavour.Booking, "6.0.0.0", "1.3.869.8");
                        add(eMajorFlavour.Booking, "6.0.1.0", "1.3.869.8");
                        add(eMajorFlavour.Booking, "6.0.2.0", "1.3.869.8");
                        add(eMajorFlavour.Booking, "6.0.3.0", "1.3.869.8");
                        add(eMajorFlavour.Booking, "6.0.4.0", "1.3.869.8");
                        add(eMajorFlavour.Booking, "6.0.5.0", "1.3.869.8");
                        add(eMajorFlavour.Booking, "6.0.6.0", "1.3.869.8");
                        add(eMajorFlavour.Booking, "6.0.7.0", "1.3.869.8");
                        add(eMajorFlavour.Booking, "6.0.8.0", "1.3.869.8");
                        add(eMajorFlavour.Booking, "6.0.9.0", "1.3.869.8");
                        add(eMajorFlavour.Booking, "6.0.10.0", "1.3.881.0");
                        add(eMajorFlavour.Booking, "6.0.11.0", "1.3.882.0");
                        add(eMajorFlavour.Booking, "6.0.12.0", "1.3.883.0");
                        add(eMajorFlavour.Booking, "6.0.13.0", "1.3.884.0");
                        add(eMajorFlavour.Booking, "6.0.15.0", "1.3.885.0");
                        add(eMajorFlavour.Booking, "6.0.16.0", "1.3.887.0");
                        add(eMajorFlavour.Booking, "6.0.17.0", "1.3.889.0");
                        add(eMajorFlavour.Booking, "6.0.19.0", "1.3.892.0");
                        add(eMajorFlavour.Booking, "6.0.20.0", "1.3.893.0");
                        add(eMajorFlavour.Booking, "6.0.21.0", "1.3.897.0");
                        add(eMajorFlavour.Booking, "6.0.22.0", "1.3.898.0");
                        add(eMajorFlavour.Booking, "6.0.26.0", "1.3.900.0");
                        add(eMajorFlavour.Booking, "6.0.27.0", "1.3.901.0");
                        add(eMajorFlavour.Booking, "6.0.28.0", "1.3.902.0");
                        add(eMajorFlavour.Booking, "6.0.29.0", "1.3.903.0");
                        add(eMajorFlavour.Booking, "6.0.31.0", "1.3.904.0");
                        add(eMajorFlavour.Booking, "6.0.33.0", "1.3.905.0");
                        add(eMajorFlavour.Booking, "6.0.34.0", "1.3.906.0");
                        add(eMajorFlavour.Booking, "6.0.35.0", "1.3.907.0");
                        add(eMajorFlavour.Booking, "6.0.36.0", "1.3.908.0");
                        add(eMajorFlavour.Booking, "6.0.40.0", "1.3.909.0");
                        add(eMajorFlavour.Booking, "6.0.41.0", "1.3.910.0");
                        add(eMajorFlavour.Booking, "6.0.42.0", "1.3.911.0");
                        add(eMajorFlavour.Booking, "6.0.43.0", "1.3.912.0");
                        add(eMajorFlavour.Booking, "6.0.44.0", "1.3.913.0");
                        add(eMajorFlavour.Booking, "6.0.45.0", "1.3.914.0");
                        add(eMajorFlavour.Booking, "6.0.46.0", "1.3.915.0");
                        add(eMajorFlavour.Booking, "6.0.48.0", "1.3.916.0");
                        add(eMajorFlavour.Booking, "6.0.54.0", "1.3.917.0");
                        add(eMajorFlavour.Booking, "6.0.57.0", "1.3.918.0");
                        add(eMajorFlavour.Booking, "6.0.58.0", "1.3.919.0");
                        add(eMajorFlavour.Booking, "6.0.59.0", "1.3.920.0");
                        add(eMajorFlavour.Booking, "6.0.60.0", "1.3.923.0");
                        add(eMajorFlavour.Booking, "6.0.61.0", "1.3.924.0");
                        add(eMajorFlavour.Booking, "6.0.62.0", "1.3.925.0");
                        add(eMajorFlavour.Booking, "6.0.63.0", "1.3.926.0");
                        add(eMajorFlavour.Booking, "6.0.63.1", "1.3.926.0");
                        add(eMajorFlavour.Booking, "6.0.63.2", "1.3.926.0");
                        add(eMajorFlavour.Booking, "6.0.64.0", "1.3.927.0");
                        // 6.0.66 has rows for .1 and .2 only.
                        add(eMajorFlavour.Booking, "6.0.66.1", "1.3.931.0");
                        add(eMajorFlavour.Booking, "6.0.66.2", "1.3.931.0");
                        add(eMajorFlavour.Booking, "6.0.69.0", "1.3.935.0");
                        add(eMajorFlavour.Booking, "6.0.70.0", "1.3.936.0");
                        add(eMajorFlavour.Booking, "6.0.72.0", "1.3.937.0");

                        add(eMajorFlavour.Booking, "6.0.73.0", "1.3.938.0");
                        add(eMajorFlavour.Booking, "6.0.73.1", "1.3.938.0");

                        add(eMajorFlavour.Booking, "6.0.74.0", "1.3.939.0");
                        add(eMajorFlavour.Booking, "6.0.74.1", "1.3.939.0");

                        add(eMajorFlavour.Booking, "6.0.75.0", "1.3.942.0");
                        add(eMajorFlavour.Booking, "6.0.76.0", "1.3.946.0");
                        add(eMajorFlavour.Booking, "6.1.10.3", "1.3.960.0");
                        add(eMajorFlavour.Booking, "6.1.10.5", "1.3.963.0");
                        add(eMajorFlavour.Booking, "6.1.10.6", "1.3.963.0");
                        add(eMajorFlavour.Booking, "6.1.10.9", "1.3.964.0");
                        add(eMajorFlavour.Booking, "6.1.10.10", "1.3.964.0");

                        add(eMajorFlavour.Mobile, "1.0.0.0", "1.3.868.3");

                        add(eMajorFlavour.Mobile, "1.0.0.1", "1.3.872.12");
                        add(eMajorFlavour.Mobile, "1.0.0.2", "1.3.872.12");
                        add(eMajorFlavour.Mobile, "1.0.0.3", "1.3.872.12");
                        add(eMajorFlavour.Mobile, "1.0.0.4", "1.3.872.12");
                        add(eMajorFlavour.Mobile, "1.0.0.5", "1.3.872.12");
                        add(eMajorFlavour.Mobile, "1.0.0.6", "1.3.872.12");
                        add(eMajorFlavour.Mobile, "1.0.0.7", "1.3.872.12");
                        add(eMajorFlavour.Mobile, "1.0.0.8", "1.3.872.12");
                        add(eMajorFlavour.Mobile, "1.0.0.9", "1.3.872.12");
                        add(eMajorFlavour.Mobile, "1.0.0.10", "1.3.872.12");
                        add(eMajorFlavour.Mobile, "1.0.0.11", "1.3.872.12");
                        add(eMajorFlavour.Mobile, "1.0.0.12", "1.3.872.12");
                        add(eMajorFlavour.Mobile, "1.0.0.13", "1.3.872.12");
                        add(eMajorFlavour.Mobile, "1.0.0.14", "1.3.872.12");
                        add(eMajorFlavour.Mobile, "1.0.0.15", "1.3.872.12");

                        add(eMajorFlavour.Mobile, "1.0.0.16", "1.3.875.0");
                        add(eMajorFlavour.Mobile, "1.0.0.17", "1.3.875.0");

                        add(eMajorFlavour.Mobile, "1.0.0.18", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.0.19", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.0.20", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.0.21", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.0.22", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.0.23", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.0.24", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.0.25", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.0.26", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.0.27", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.0.28", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.0.29", "1.3.876.0");

                        add(eMajorFlavour.Mobile, "1.0.30.1", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.30.2", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.30.3", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.30.4", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.30.5", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.30.6", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.30.7", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.30.8", "1.3.876.0");
                        add(eMajorFlavour.Mobile, "1.0.30.9", "1.3.876.0");

                        add(eMajorFlavour.Mobile, "1.0.31.0", "1.3.876.1");
                        add(eMajorFlavour.Mobile, "1.0.31.1", "1.3.876.1");

                        add(eMajorFlavour.Mobile, "1.0.32.0", "1.3.876.1");

                        add(eMajorFlavour.Mobile, "1.0.32.1", "1.3.876.3");
                        add(eMajorFlavour.Mobile, "1.0.32.2", "1.3.876.4");

                        add(eMajorFlavour.Mobile, "1.0.33.0", "1.3.876.4");
                        add(eMajorFlavour.Mobile, "1.0.33.1", "1.3.876.4");
                        add(eMajorFlavour.Mobile, "1.0.33.2", "1.3.876.4");

                        // The seven 1.0.34 rows need 1.3.876.5.
                        add(eMajorFlavour.Mobile, "1.0.34.0", "1.3.876.5");
                        add(eMajorFlavour.Mobile, "1.0.34.1", "1.3.876.5");
                        add(eMajorFlavour.Mobile, "1.0.34.2", "1.3.876.5");
                        add(eMajorFlavour.Mobile, "1.0.34.3", "1.3.876.5");
                        add(eMajorFlavour.Mobile, "1.0.34.4", "1.3.876.5");
                        add(eMajorFlavour.Mobile, "1.0.34.5", "1.3.876.5");
                        add(eMajorFlavour.Mobile, "1.0.34.6", "1.3.876.5");

                        add(eMajorFlavour.Mobile, "1.0.35.0", "1.3.879.0");

                        add(eMajorFlavour.Mobile, "1.0.35.1", "1.3.880.0");
                        add(eMajorFlavour.Mobile, "1.0.35.2", "1.3.880.0");
                        add(eMajorFlavour.Mobile, "1.0.35.3", "1.3.880.0");
                        add(eMajorFlavour.Mobile, "1.0.35.4", "1.3.880.0");
                        add(eMajorFlavour.Mobile, "1.0.35.5", "1.3.880.0");
                        add(eMajorFlavour.Mobile, "1.0.35.6", "1.3.880.0");
                        add(eMajorFlavour.Mobile, "1.0.35.7", "1.3.880.0");
                        add(eMajorFlavour.Mobile, "1.0.35.8", "1.3.880.0");
                        add(eMajorFlavour.Mobile, "1.0.35.9", "1.3.880.0");

                        add(eMajorFlavour.Mobile, "1.0.36.0", "1.3.886.0");
                        add(eMajorFlavour.Mobile, "1.0.36.1", "1.3.886.0");

                        add(eMajorFlavour.Mobile, "1.0.37.0", "1.3.886.0");

                        add(eMajorFlavour.Mobile, "1.0.37.1", "1.3.888.0");
                        add(eMajorFlavour.Mobile, "1.0.37.2", "1.3.888.0");

                        add(eMajorFlavour.Mobile, "1.0.37.3", "1.3.890.0");
                        add(eMajorFlavour.Mobile, "1.0.37.4", "1.3.890.0");

                        add(eMajorFlavour.Mobile, "1.0.37.5", "1.3.890.1");

                        add(eMajorFlavour.Mobile, "1.0.37.6", "1.3.890.2");

                        add(eMajorFlavour.Mobile, "1.0.38.0", "1.3.892.0");

                        add(eMajorFlavour.Mobile, "1.0.39.0", "1.3.897.0");

                        add(eMajorFlavour.Mobile, "1.0.39.1", "1.3.898.0");

                        add(eMajorFlavour.Mobile, "1.0.39.2", "1.3.899.0");

                        add(eMajorFlavour.Mobile, "1.0.39.3", "1.3.900.0");

                        add(eMajorFlavour.Mobile, "1.0.40.0", "1.3.900.0");

                        add(eMajorFlavour.Mobile, "1.0.40.1", "1.3.903.0");
                        add(eMajorFlavour.Mobile, "1.0.40.2", "1.3.903.0");

                        add(eMajorFlavour.Mobile, "1.0.41.0", "1.3.907.0");

                        add(eMajorFlavour.Mobile, "1.0.41.1", "1.3.908.0");

                        add(eMajorFlavour.Mobile, "1.0.42.0", "1.3.914.0");
                        add(eMajorFlavour.Mobile, "1.0.42.1", "1.3.914.0");
                        add(eMajorFlavour.Mobile, "1.0.42.2", "1.3.914.0");

                        add(eMajorFlavour.Mobile, "1.0.43.0", "1.3.942.0");

                        add(eMajorFlavour.Mobile, "1.0.43.1", "1.3.943.0");
                        add(eMajorFlavour.Mobile, "1.0.43.2", "1.3.943.0");
                        add(eMajorFlavour.Mobile, "1.0.43.3", "1.3.943.0");
                        add(eMajorFlavour.Mobile, "1.0.43.4", "1.3.943.0");

                        add(eMajorFlavour.Mobile, "1.0.44.0", "1.3.943.0");

                        add(eMajorFlavour.Mobile, "1.0.44.1", "1.3.946.0");
                        add(eMajorFlavour.Mobile, "1.0.44.2", "1.3.946.0");

                        add(eMajorFlavour.Mobile, "1.0.45.0", "1.3.950.0");

                        add(eMajorFlavour.Mobile, "1.0.45.1", "1.3.957.0");
                        add(eMajorFlavour.Mobile, "1.0.45.2", "1.3.957.0");

                        add(eMajorFlavour.Mobile, "1.0.46.0", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.46.1", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.46.2", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.46.3", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.46.4", "1.3.958.0");

                        add(eMajorFlavour.Mobile, "1.0.47.0", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.47.1", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.47.2", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.47.3", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.47.4", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.47.5", "1.3.958.0");

                        add(eMajorFlavour.Mobile, "1.0.48.0", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.48.1", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.48.2", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.48.3", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.48.4", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.48.5", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.48.6", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.48.7", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.48.8", "1.3.958.0");
                        add(eMajorFlavour.Mobile, "1.0.48.9", "1.3.958.0");

                        add(eMajorFlavour.Mobile, "1.0.49.0", "1.3.962.0");
                        add(eMajorFlavour.Mobile, "1.0.49.1", "1.3.962.0");
                        add(eMajorFlavour.Mobile, "1.0.49.2", "1.3.962.0");
                        add(eMajorFlavour.Mobile, "1.0.49.3", "1.3.962.0");
                        add(eMajorFlavour.Mobile, "1.0.49.4", "1.3.962.0");
                        add(eMajorFlavour.Mobile, "1.0.49.5", "1.3.962.0");
                        add(eMajorFlavour.Mobile, "1.0.49.6", "1.3.962.0");
                        add(eMajorFlavour.Mobile, "1.0.49.7", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.49.8", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.49.9", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.49.10", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.49.11", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.49.12", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.49.13", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.49.14", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.49.15", "1.3.963.0");

                        // The nineteen 1.0.50 rows keep 1.3.963.0.
                        add(eMajorFlavour.Mobile, "1.0.50.0", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.1", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.2", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.3", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.4", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.5", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.6", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.7", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.8", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.9", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.10", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.11", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.12", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.13", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.14", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.15", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.16", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.17", "1.3.963.0");
                        add(eMajorFlavour.Mobile, "1.0.50.18", "1.3.963.0");

                        add(eMajorFlavour.Mobile, "1.0.51.0", "1.3.964.6");
                        add(eMajorFlavour.Mobile, "1.0.51.1", "1.3.965.1");
                        add(eMajorFlavour.Mobile, "1.0.51.2", "1.3.965.1");
                        add(eMajorFlavour.Mobile, "1.0.51.3", "1.3.965.1");
                        add(eMajorFlavour.Mobile, "1.0.51.4", "1.3.965.1");
                        add(eMajorFlavour.Mobile, "1.0.51.5", "1.3.965.1");
                        add(eMajorFlavour.Mobile, "1.0.51.6", "1.3.965.1");

                        // The six 1.0.52 rows and the fifteen 1.0.53 rows all need 1.3.966.0.
                        add(eMajorFlavour.Mobile, "1.0.52.0", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.52.1", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.52.2", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.52.3", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.52.4", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.52.5", "1.3.966.0");

                        add(eMajorFlavour.Mobile, "1.0.53.0", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.53.1", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.53.2", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.53.3", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.53.4", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.53.5", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.53.6", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.53.7", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.53.8", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.53.9", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.53.10", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.53.11", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.53.12", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.53.13", "1.3.966.0");
                        add(eMajorFlavour.Mobile, "1.0.53.14", "1.3.966.0");

                        add(eMajorFlavour.Mobile, "1.0.54.0", "1.3.968.0");
                        add(eMajorFlavour.Mobile, "1.0.54.1", "1.3.968.0");
                        add(eMajorFlavour.Mobile, "1.0.54.2", "1.3.968.0");
                        add(eMajorFlavour.Mobile, "1.0.54.3", "1.3.968.0");

                        add(eMajorFlavour.Mobile, "1.0.54.4", "1.3.968.2");
                        add(eMajorFlavour.Mobile, "1.0.54.5", "1.3.968.2");
                        add(eMajorFlavour.Mobile, "1.0.54.6", "1.3.968.2");
                        add(eMajorFlavour.Mobile, "1.0.54.7", "1.3.968.2");
                        add(eMajorFlavour.Mobile, "1.0.54.8", "1.3.968.2");

                        // The fourteen 1.0.55 rows need 1.3.968.17.
                        add(eMajorFlavour.Mobile, "1.0.55.0", "1.3.968.17");
                        add(eMajorFlavour.Mobile, "1.0.55.1", "1.3.968.17");
                        add(eMajorFlavour.Mobile, "1.0.55.2", "1.3.968.17");
                        add(eMajorFlavour.Mobile, "1.0.55.3", "1.3.968.17");
                        add(eMajorFlavour.Mobile, "1.0.55.4", "1.3.968.17");
                        add(eMajorFlavour.Mobile, "1.0.55.5", "1.3.968.17");
                        add(eMajorFlavour.Mobile, "1.0.55.6", "1.3.968.17");
                        add(eMajorFlavour.Mobile, "1.0.55.7", "1.3.968.17");
                        add(eMajorFlavour.Mobile, "1.0.55.8", "1.3.968.17");
                        add(eMajorFlavour.Mobile, "1.0.55.9", "1.3.968.17");
                        add(eMajorFlavour.Mobile, "1.0.55.10", "1.3.968.17");
                        add(eMajorFlavour.Mobile, "1.0.55.11", "1.3.968.17");
                        add(eMajorFlavour.Mobile, "1.0.55.12", "1.3.968.17");
                        add(eMajorFlavour.Mobile, "1.0.55.13", "1.3.968.17");

                        // The 1.0.56 and 1.0.57 rows all need 1.3.969.36.
                        add(eMajorFlavour.Mobile, "1.0.56.0", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.56.1", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.56.2", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.56.3", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.56.4", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.56.5", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.56.6", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.56.7", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.56.8", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.56.9", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.56.10", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.56.11", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.56.12", "1.3.969.36");

                        add(eMajorFlavour.Mobile, "1.0.57.0", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.57.1", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.57.2", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.57.3", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.57.4", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.57.5", "1.3.969.36");
                        add(eMajorFlavour.Mobile, "1.0.57.6", "1.3.969.36");

                        add(eMajorFlavour.Mobile, "1.0.58.0", "1.3.972.5");
                        add(eMajorFlavour.Mobile, "1.0.58.1", "1.3.972.6");
                        // The last row added. A new release goes in as another add call inside
                        // this try, with a flavour and release pair not used before; otherwise the
                        // getter throws on first use.
                        add(eMajorFlavour.Mobile, "1.0.58.2", "1.3.972.6");
                    }
                    catch (ArgumentException ex)
                    {
                        // This is reached when a duplicate key makes Dictionary.Add throw.
                        throw new Core.Exceptions.GarroraDeveloperException("You MUST only have one instance of the application version against a core version.  Muppet");
                    }

                }

                // Every read after the first returns this same instance without running any add
                // call again.
                return _Compatibility;

            }
        }

        public static string BuildFromParts(eMajorFlavour Product, string ProductVersion)
        {
            return Product + "|" + ProductVersion;
        }

        /// <summary>
        /// Adds one register entry. It must only be called while the Compatibility getter is
        /// filling _Compatibility, because it writes to that field directly.
        /// </summary>
        private static void add(eMajorFlavour product, string productVersion, string coreVersion, string hash = null)
        {
            // A product listed in productsRequiringHash has to have an install code. Its rows are
            // later matched against the Code column of the version file.
            if (hash == null && productsRequiringHash.Contains(product))
            {
                // Raised before Dictionary.Add, so the rejected row never enters the register. The
                // message names the flavour, for example C300.
                throw new Core.Exceptions.GarroraDeveloperException(string.Format("You must use a hash when adding a {0} version, numpty boy.", product));
            }

            // Add, unlike the indexer, refuses a key that is already present and throws
            // ArgumentException, which the getter's catch reports as a developer exception.
            // Whatever was passed as hash, null included, is stored unchanged.
            _Compatibility.Add(BuildFromParts(product, productVersion), new VersionDetails(coreVersion, hash));

        }
        public static string RequiredCore(eMajorFlavour Product, string ProductVersion)
        {

            string pair = VersionHistory.BuildFromParts(Product, ProductVersion);
            string res = "0.0.0.0";
            string cRes = Utils.CoreVersion;
            // The key is checked first so that a release with no row produces the developer
            // exception with a readable message, not the KeyNotFoundException the dictionary
            // indexer would raise.
            if (VersionHistory.Compatibility.ContainsKey(pair) == true)
            {
                res = VersionHistory.Compatibility[pair].CoreVersion;
            }
            else
            {
                throw new Core.Exceptions.GarroraDeveloperException(string.Format("You haven't added version {0} of {1} into VersionHistory.Compatibility", ProductVersion, Product.ToString()));
            }

            return res;

        }
        /// <summary>
        /// Returns the whole register entry, including the install code. An unknown release throws
        /// rather than returning null.
        /// </summary>
        public static VersionDetails GetDetails(eMajorFlavour Product, string ProductVersion)
        {

            // Uses the same key as RequiredCore, so both methods find or miss exactly the same
            // releases.
            string pair = BuildFromParts(Product, ProductVersion);
            string cRes = Utils.CoreVersion;
            if (VersionHistory.Compatibility.ContainsKey(pair) == true)
            {
                // Returns the VersionDetails object held by the register, not a copy. Its fields
                // are public, so a caller that assigns to CoreVersion or ProductHash changes that
                // entry for every later lookup, including the file checks.
                return VersionHistory.Compatibility[pair];
            }
            else
            {
                throw new Core.Exceptions.GarroraDeveloperException(string.Format("You haven't added version {0} of {1} into VersionHistory.Compatibility", ProductVersion, Product.ToString()));
            }

        }
        /// <summary>
        /// Returns true when the installed core is at or above the release's required core. It
        /// throws when the release is not in the register.
        /// </summary>
        public static bool CanIRun(eMajorFlavour Product, string ProductVersion)
        {
            // Stays false when the release is known but the current core is lower than required.
            // An unknown release throws instead, so a false result means a known release whose
            // required core is above the current one.
            bool res = false;
            string pair = BuildFromParts(Product, ProductVersion);
            // The current core string comes from Utils.CoreVersion and is parsed below alongside
            // the stored requirement.
            string cRes = Utils.CoreVersion;
            if (VersionHistory.Compatibility.ContainsKey(pair) == true)
            {
                // The stored entry; only its CoreVersion takes part in the decision, and the
                // install code is ignored here.
                VersionDetails ver = VersionHistory.Compatibility[pair];
                string requiredCore = ver.CoreVersion;
                Version rCore = new Version(ver.CoreVersion);
                Version currCore = new Version(cRes);
                if (currCore >= rCore)
                {
                    res = true;
                }
            }
            else
            {
                // Same message format as in RequiredCore, naming the release and then the flavour.
                throw new Core.Exceptions.GarroraDeveloperException(string.Format("You haven't added version {0} of {1} into VersionHistory.Compatibility", ProductVersion, Product.ToString()));
            }

            return res;

        }
        /// <summary>
        /// Checks the local version file for a Product row whose Name, Version and Code all match
        /// the register entry. Any failure falls back to FoundProductInXmlFile_OldWay.
        /// </summary>
        public static bool FoundProductInXmlFile(eMajorFlavour product, string productVersion)
        {
            // The default answer. Only a matching row in the loop sets it to true, and the catch
            // replaces it with the fallback's answer.
            bool res = false;

            // The DataSet is created outside the try, but everything that reads the file or the
            // register happens inside it, so any failure there goes to the fallback.
            DataSet vers = new DataSet();
            try
            {
                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (FileStream fileStreamObj = new FileStream(Core.CoreSettings.System.VersionFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // ReadXml infers tables and columns from the XML itself. A Product table with
                    // Name, Version and Code columns therefore exists only if the file contains
                    // those elements.
                    vers.ReadXml(fileStreamObj);

                    // Tables returns null when the file has no Product table. The Rows access
                    // below then throws NullReferenceException, which the catch treats like any
                    // other failure. A missing column makes the row indexer throw
                    // ArgumentException, with the same result.
                    DataTable prods = vers.Tables["Product"];

                    // GetDetails throws for a release missing from the register. That exception
                    // also lands in the catch below and sends the check down the old path.
                    VersionHistory.VersionDetails pDets = VersionHistory.GetDetails(product, productVersion);
                    // Each row is compared on three text values. Name must equal the flavour's
                    // enum name, such as "C300". Version must equal the release exactly. Code must
                    // equal ProductHash. Cell values are turned into text through ToString, so an
                    // empty cell gives an empty string, not null.
                    foreach (DataRow prod in prods.Rows)
                    {
                        // The loop does not stop at a match. Any one matching row is enough to
                        // return true.
                        if (prod["Name"].ToString() == product.ToString()
                            && prod["Version"].ToString() == productVersion
                            && prod["Code"].ToString() == pDets.ProductHash)
                        {
                            // Reached when all three values match by case-sensitive equality. For
                            // Booking and Mobile, ProductHash is null and a cell's text never
                            // equals null, so those products get false from this loop.
                            res = true;
                        }

                    }
                }
            }
            catch (Exception ex)
            { // will be in same boat as old method
              // however we want to log the error somewhere
                Garrora.Data.TAudit.RemoteWrite(Garrora.TConst.eRemoteAuditType.Developer, "Exception in FoundProductInXmlFile.  Will try old way", "", "", "", "", "", 0, null, "", 0);
                // Only the exception's Message is written, not its type or stack trace.
                Garrora.Data.TAudit.RemoteWrite(Garrora.TConst.eRemoteAuditType.Developer, string.Format("   exception was: {0}", ex.Message), "", "", "", "", "", 0, null, "", 0);
                // The fallback's result becomes the answer. It is logged both before and after so
                // that the cause is kept.
                res = FoundProductInXmlFile_OldWay(product, productVersion);
                // Records the fallback's result, so the log holds both the reason the first reader
                // failed and the answer that replaced it.
                Garrora.Data.TAudit.RemoteWrite(Garrora.TConst.eRemoteAuditType.Developer, string.Format("After old way, res is {0}", res), "", "", "", "", "", 0, null, "", 0);
            }

            // The result is true from a matching row, the fallback's result after an exception, or
            // false otherwise. A release with no row ends here as false: GetDetails throws in both
            // readers, and the fallback swallows its own exception.
            return res;

        }
        /// <summary>
        /// This reads the file by path with ReadXml's default file sharing. Every failure,
        /// including a missing Product table or an unknown release, is swallowed and gives false.
        /// </summary>
        public static bool FoundProductInXmlFile_OldWay(eMajorFlavour product, string productVersion)
        {
            // Stays false unless a row matches. The empty catch below also leaves it false, so the
            // caller cannot tell a failed read from a file that lacks the product.
            bool res = false;
            try
            {
                // The DataSet is created inside the try here, so even its construction falls under
                // the empty catch.
                DataSet vers = new DataSet();
                // Reads the file by its path and lets ReadXml open it. If another process holds
                // the file in a way that blocks this open, the exception lands in the empty catch
                // and the method returns false.
                vers.ReadXml(Core.CoreSettings.System.VersionFile);

                // Null when the file has no Product table, which makes the loop throw into the
                // empty catch.
                DataTable prods = vers.Tables["Product"];

                // A release with no row in the register throws here, before any of the file's rows
                // are looked at.
                VersionHistory.VersionDetails pDets = VersionHistory.GetDetails(product, productVersion);
                // Applies the same three-value test as FoundProductInXmlFile, so both readers
                // agree on what counts as a match.
                foreach (DataRow prod in prods.Rows)
                {
                    if (prod["Name"].ToString() == product.ToString()
                        && prod["Version"].ToString() == productVersion
                        && prod["Code"].ToString() == pDets.ProductHash)
                    {
                        res = true;
                    }

                }
            }
            catch { }

            return res;

        }

        /// <summary>
        /// Searches for the first register entry whose core version equals the given string
        /// exactly, in the dictionary's enumeration order. It returns "unknown" when nothing
        /// matches.
        /// </summary>
        public static string GetGarroraVersionFromCoreVersion(string coreVersion)
        {
            string res = "unknown";

            // Reading Compatibility fills the register on first use. The loop then walks the
            // entries until one matches. The Dictionary type does not promise any enumeration
            // order, so when several rows share a core, the key returned is not fixed by the order
            // of the add calls.
            foreach (KeyValuePair<string, VersionDetails> itm in VersionHistory.Compatibility)
            {
                if (itm.Value.CoreVersion == coreVersion)
                {
                    // The "Garrora4|" prefix is removed when present. Otherwise the full key is
                    // returned.
                    res = itm.Key.Replace("Garrora4|", "");
                    break;
                }
            }

            return res;
        }

    }
}
