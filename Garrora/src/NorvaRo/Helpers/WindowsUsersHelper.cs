/*
 * Lists Windows accounts as UserGroupSecurity entries holding a display name, a SID string and a
 * domain flag, each result sorted by display name. Local users and local groups come from the
 * machine's account store through AccountManagement query-by-example searches, shown as
 * MACHINE\name. Domain users and groups come from a directory search, with each SID turned back
 * into an account name; any entry whose lookup or translation fails is skipped, not reported. A
 * caller can merge the lists and use Checked to mark which accounts were chosen.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Principal;

namespace NorvaRo.Helpers
{
    public static class WindowsUsersHelper
    {
        /// <summary>
        /// Checked is the only member that can change after construction.
        /// </summary>
        public class UserGroupSecurity
        {
            public string ID { get; private set; }
            public string Description { get; private set; }
            public bool Checked { get; set; }
            public bool IsDomainAccount { get; private set; }

            public UserGroupSecurity(string desc, string id, bool isDomain, bool isChecked = false)
            {
                ID = id;
                Description = desc;
                Checked = isChecked;
                IsDomainAccount = isDomain;
            }
        }

        /// <summary>
        /// Returns the SID string of the account the process runs as.
        /// </summary>
        public static string GetCurrentUserSID()
        {
            return UserPrincipal.Current.Sid.Value;
        }

        public static List<UserGroupSecurity> GetLocalUsers()
        {
            List<UserGroupSecurity> result = new List<UserGroupSecurity>();

            string currentSDI = UserPrincipal.Current.Sid.Value;

            // A Machine context makes the search cover local accounts only.
            PrincipalContext context = new PrincipalContext(ContextType.Machine, System.Environment.MachineName);

            UserPrincipal user = new UserPrincipal(context);

            // The wildcard name turns the blank principal into a match-all query template.
            user.Name = "*"; 

            PrincipalSearcher searcher = new PrincipalSearcher();

            searcher.QueryFilter = user;

            PrincipalSearchResult<Principal> results = searcher.FindAll();

            try
            {

                // Accounts without a SID are left out because callers work with SID strings.
                foreach (UserPrincipal a in results)
                {
                    if (a.Sid != null)
                    {
                        result.Add(new UserGroupSecurity(context.Name + "\\" + a.Name, a.Sid.Value, false));
                    }
                }
            }
            finally
            {
                results.Dispose();
            }

            // Sorted by the MACHINE\name text, so the order is case-sensitive ordinal-free string
            // order from the default comparer.
            return result.OrderBy(o => o.Description).ToList();
        }

        public static List<UserGroupSecurity> GetLocalGroups()
        {
            List<UserGroupSecurity> result = new List<UserGroupSecurity>();


            PrincipalContext context = new PrincipalContext(ContextType.Machine, System.Environment.MachineName);

            // Same pattern as GetLocalUsers, but with a group template so only local groups are
            // returned.
            GroupPrincipal group = new GroupPrincipal(context);

            group.Name = "*";

            PrincipalSearcher searcher = new PrincipalSearcher();

            searcher.QueryFilter = group;

            PrincipalSearchResult<Principal> results = searcher.FindAll();

            try
            {
                foreach (GroupPrincipal a in results)
                {
                    if (a.Sid != null)
                    {
                        result.Add(new UserGroupSecurity(context.Name + "\\" + a.Name, a.Sid.Value, false));
                    }
                }
            }
            finally
            {
                results.Dispose();
            }

            return result.OrderBy(o => o.Description).ToList();
        }

        /// <summary>
        /// The ignoreSIDs list must not be null; SIDs in it are left out of the result.
        /// </summary>
        public static List<UserGroupSecurity> GetDomainUsersAndGroups(List<string> ignoreSIDs)
        {
            List<UserGroupSecurity> result = new List<UserGroupSecurity>();

            string currentSDI = UserPrincipal.Current.Sid.Value;

            // With no search root, the searcher uses the directory of the domain the process is
            // logged on to.
            DirectorySearcher searcher = new DirectorySearcher();

            searcher.Filter =
                "(&(|(objectClass=group)(objectclass=user)))";

            using (SearchResultCollection results = searcher.FindAll())
            {
                foreach (SearchResult other in results)
                {
                    DirectoryEntry loop = null;

                    try
                    {
                        loop = other.GetDirectoryEntry();
                    }
                    catch
                    {
                        // No Implementation -> Not critical, go on with next enumeration.
                    }

                    if (loop != null)
                    {
                        // Narrows to entries whose schema class is exactly user or group, which
                        // drops, for example, computer objects that also match objectclass=user.
                        if (loop.SchemaClassName == "user" ||
                            loop.SchemaClassName == "group")
                        {
                            SecurityIdentifier sid = null;

                            try
                            {
                                // objectSid holds the binary SID; reading it or building the SID
                                // can fail for odd entries, which are then skipped.
                                sid = new SecurityIdentifier(loop.Properties["objectSid"][0] as byte[], 0);
                            }
                            catch
                            {
                                // No Implementation -> Not critical, go on with next enumeration.
                            }

                            if (sid != null && !ignoreSIDs.Contains(sid.Value))
                            {
                                try
                                {
                                    // Translation gives DOMAIN\name text; accounts that no longer
                                    // resolve throw here and are skipped.
                                    string accountName = sid.Translate(typeof(NTAccount)).ToString();
                                    result.Add(new UserGroupSecurity(accountName, sid.Value, true));
                                }
                                catch
                                {
                                    // No Implementation -> Not critical, go on with next enumeration.
                                    // Some local accounts are not available anymore, we can ignore them.
                                    continue;
                                }
                            }
                        }
                    }
                }
            }

            return result.OrderBy(o => o.Description).ToList();
        }
    }
}
