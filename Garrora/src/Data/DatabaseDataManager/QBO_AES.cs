/*
 * Moves three connection values (access token, refresh token and realm ID) from the ACCOUNTS_QBO
 * global settings into the Settings.Accounts.QBO.Connection properties. Each old value is passed
 * through DecryptText. It is copied only when the result is non-empty and the new property is
 * still empty, and the old setting is then written back as an empty string. Values already present
 * in the new location are never overwritten, and in that case the old entries stay in place.
 */
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class QBO_AES : DataVersionChange
    {
        public override string ChangeHash { get { return "d7452452-c7b8-4ac8-8f9d-352337a6862c"; } }
        public override string FriendlyDescription { get { return "Moving qbo settings"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        public override DataVersionChangeRunResult Run()
        {
            // Get the existing data
            string encryptedAccessToken = Core.TCrypt.DecryptText(TGlobalSetting.Read("ACCOUNTS_QBO", "Connection.AccessToken_OAuth2", ""), Core.TCrypt.ePurpose.GlobalSetting_QBO);
            string encryptedRefreshToken = Core.TCrypt.DecryptText(TGlobalSetting.Read("ACCOUNTS_QBO", "Connection.RefreshToken_OAuth2", ""), Core.TCrypt.ePurpose.GlobalSetting_QBO);
            string encryptedRealmID = Core.TCrypt.DecryptText(TGlobalSetting.Read("ACCOUNTS_QBO", "Connection.OAuth2_RealmID", ""), Core.TCrypt.ePurpose.GlobalSetting_QBO);

            // Move it if there was data there.
            if (!string.IsNullOrEmpty(encryptedAccessToken) && string.IsNullOrEmpty(Settings.Accounts.QBO.Connection.OAuth2_AccessToken))
            {
                Settings.Accounts.QBO.Connection.OAuth2_AccessToken = encryptedAccessToken;
                // The old setting is blanked only after the copy, so once it is empty later runs
                // skip this branch.
                TGlobalSetting.Write("ACCOUNTS_QBO", "Connection.AccessToken_OAuth2", "", TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
            }
            if (!string.IsNullOrEmpty(encryptedRefreshToken) && string.IsNullOrEmpty(Settings.Accounts.QBO.Connection.OAuth2_RefreshToken))
            {
                Settings.Accounts.QBO.Connection.OAuth2_RefreshToken = encryptedRefreshToken;
                TGlobalSetting.Write("ACCOUNTS_QBO", "Connection.RefreshToken_OAuth2", "", TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
            }
            if (!string.IsNullOrEmpty(encryptedRealmID) && string.IsNullOrEmpty(Settings.Accounts.QBO.Connection.OAuth2_RealmID))
            {
                Settings.Accounts.QBO.Connection.OAuth2_RealmID = encryptedRealmID;
                TGlobalSetting.Write("ACCOUNTS_QBO", "Connection.OAuth2_RealmID", "", TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
            }

            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
