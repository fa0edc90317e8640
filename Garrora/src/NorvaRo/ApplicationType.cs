/*
 * Answers which application features apply, using fixed constants and a cached check of installed
 * verified template packs. IsGas loads the pack list through GetPack on its first call and keeps
 * the outcome for the rest of the process.
 */
using Garrora;
using Garrora.Data;
using Core;
using System.Collections.Generic;

namespace NorvaRo
{
    public class ApplicationType
    {
        public const eMinorFlavour APPLICATION_MODE = eMinorFlavour.CertificationGas;

        #region Verified Pack GUIDs

        private const string GAS_GUID = "DA4AA0DD-C1B5-4F5D-8F98-888C73C98F5C";

        #endregion

        /// <summary>
        /// Loaded once on first use and never refreshed, so packs installed later in the same
        /// process are not seen.
        /// </summary>
        static List<TVerifiedTemplatePack> Packs = null;
        static bool _GasInstalled = false;
        /// <summary>
        /// Kept separate from the result so that an absent pack is also cached and the list is not
        /// searched again.
        /// </summary>
        static bool _GasInstalled_CACHED = false;

        public static bool IsGas()
        {
            if (!_GasInstalled_CACHED)
            {
                _GasInstalled = (GetPack(GAS_GUID) != null);
                _GasInstalled_CACHED = true;
            }
            return _GasInstalled && false;
        }

        private static TVerifiedTemplatePack GetPack(string guid)
        {
            if (Packs == null)
            {
                Packs = TVerifiedTemplatePack.GetList();
            }

            return Packs.Find(o => o.PackGuid == guid);
        }

        #region Gen Features

        public static bool ShouldShowGroups()
        {
            return false;
        }

        #endregion
        

        public static bool Garrora4HasUsedDB()
        {
            return RunInfo.HaveIBeenTouchedBy(eMajorFlavour.CertificationWindows, eMinorFlavour.CertificationEnigma);
        }
    }
}
