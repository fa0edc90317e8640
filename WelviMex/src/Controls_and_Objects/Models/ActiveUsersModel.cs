using Garrora.Data;
using System.Collections.Generic;

namespace WelviMex.Controls_and_Objects.Models
{
    /// <summary>
    /// The active users window: one row per licence in use (user, machine, session, login date).
    /// </summary>
    public class ActiveUsersModel
    {
        public List<TLicence> Licences { get; private set; }

        public ActiveUsersModel()
        {
            Licences = TLicence.GetList();
        }
    }
}
