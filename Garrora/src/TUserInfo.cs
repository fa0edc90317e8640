/*
 * Holds per-session user identity: a fresh GUID session ID, the user record and its ID, plus host
 * name and IP address lookups. The name-based constructor resolves the user through
 * TUser.FindUser. The host values come from DNS and are cached per instance for 60 seconds.
 */
using System;
using Garrora.Data;
using Core;
using Core.Exceptions;
using System.Net;

namespace Garrora
{
    public class TUserInfo
    {
        private int _UserID = 0;
        private TUser _User = null;
        private string _SessionID = "";

        /// <summary>
        /// Each instance gets a newly generated GUID string as its session ID.
        /// </summary>
        public TUserInfo()
        {
            _SessionID = System.Guid.NewGuid().ToString();
        }

        public TUserInfo(string userName)
            : this()
        {
            // Runs after the parameterless constructor, so the session ID is already set; a name
            // with no matching user throws RecordNotFoundException and no instance is returned.
            TUser u = TUser.FindUser(userName);
            if (u == null)
            {
                throw new RecordNotFoundException(String.Format("Unable to find user '{0}'", userName));
            }

            User = u;
            UserID = u.ID;
        }

        public string SessionID
        {
            get
            {
                return _SessionID;
            }
            set
            {
                _SessionID = value;
            }
        }

        public TUser User
        {
            get
            {
                return this._User;
            }
            set
            {
                this._User = value;
            }
        }

        public int UserID
        {
            get
            {
                return this._UserID;
            }
            set
            {
                this._UserID = value;
            }
        }

        /// <summary>
        /// A null cache time means the name has never been fetched, which forces a lookup on the
        /// first read.
        /// </summary>
        DateTime? MachineNameCacheTime = null;
        string _MachineName = "";
        public string MachineName
        {
            get
            {
                // Only get machine name once in a while as there is a massive performance hit
                // on this property
                if (MachineNameCacheTime == null || ((DateTime.Now - MachineNameCacheTime.Value).TotalSeconds > 60))
                {
                    _MachineName = Dns.GetHostName();
                    MachineNameCacheTime = DateTime.Now;
                }
                return _MachineName;
            }
        }

        DateTime? IPCacheTime = null;
        string _IPAddress = "";
        public string IPAddress
        {
            get
            {
                // Only get IP address once in a while as there is a massive performance hit
                // on this property
                if (IPCacheTime == null || ((DateTime.Now - IPCacheTime.Value).TotalSeconds > 60))
                {
                    System.Net.IPAddress[] IP4Address = Dns.GetHostEntry(Dns.GetHostName()).AddressList;

                    // Each address is appended with a trailing space as its separator.
                    string ips = "";
                    for (int i = 0; i < IP4Address.Length; i++)
                    {
                        ips = ips + IP4Address[i].ToString() + " ";
                    }

                    // Strings longer than 200 characters are cut to their first 199, e.g. a
                    // 230-character list becomes 199 characters.
                    if (ips.Length > 200)
                    {
                        ips = ips.Substring(0, 199);
                    }

                    _IPAddress = ips;
                    IPCacheTime = DateTime.Now;
                }
                return _IPAddress;
            }
        }
    }
}
