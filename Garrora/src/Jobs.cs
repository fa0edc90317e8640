/*
 * Holds two switches in the global CLIKJOBS section. Each reads true until false is written, and
 * every write uses the DONTLock mode. The section and key strings are inline literals, so any
 * other reader must spell them exactly the same way.
 */
namespace Garrora {
	public partial class Settings {
		public class Jobs {
			public static bool ShowNewJobsPrivs {
				get {
					return Data.TGlobalSetting.Read("CLIKJOBS", "SHOW NEW PRIVS", true);
				}
				set {
					Data.TGlobalSetting.Write("CLIKJOBS", "SHOW NEW PRIVS", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			public static bool ShowNewRequiermentOptions {
				get {
					return Data.TGlobalSetting.Read("CLIKJOBS", "SHOW NEW REQS(1)", true);
				}
				set {
					Data.TGlobalSetting.Write("CLIKJOBS", "SHOW NEW REQS(1)", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
		}
	}
}
