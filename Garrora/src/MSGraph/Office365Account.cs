/*
 * Pairs an account with a shared flag; DisplayName shows the username, with " (shared)" appended
 * when the account is shared.
 */
using Microsoft.Graph;
using Microsoft.Identity.Client;

namespace Garrora.MSGraph {
    public class Office365Account {
        public IAccount Account { get; set; }

        public bool Shared { get; set; }

        public string DisplayName {
            get {
                if(!Shared) {
                    return Account.Username;
                } else {
                    return Account.Username + " (shared)";
                }
            }
        }
    }
}
