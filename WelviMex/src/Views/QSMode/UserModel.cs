/*
 * Wraps a user for QS-mode selection, exposing its display name as Title and a settable enable
 * flag.
 */
using Garrora.Data;

namespace WelviMex.Views.QSMode
{
    public class UserModel
    {
        public TUser User { get; private set; }

        public string Title => User.DisplayName;

        public bool EnableQSMode { get; set; }

        public UserModel(TUser user)
        {
            User = user;
        }
    }
}
