/*
 * Exposes one option, ShowSiteColumnHeaders, which is read and written through TUserSetting rather
 * than TGlobalSetting under SITESANDEQUIPMENT, with false as its default.
 */
namespace Garrora
{
    using Garrora.Data;

    public partial class Settings
    {
        #region  SitesAndEquipment Stuff
        public class SitesAndEquipment
        {
            public static bool ShowSiteColumnHeaders
            {
                get { return TUserSetting.Read("SITESANDEQUIPMENT", "ShowSiteColumnHeaders", false); }
                set { TUserSetting.Write("SITESANDEQUIPMENT", "ShowSiteColumnHeaders", value); }
            }
        }
        #endregion
    }
}
