using Garrora.Data;

namespace WelviMex.Models
{
    /// <summary>
    /// A user offered in a drop-down list; the list shows the user name.
    /// </summary>
    public class UsersModel
    {
        public TUser User { get; private set; }

        public UsersModel(TUser user)
        {
            User = user;
        }

        public override string ToString()
        {
            return User.UserName;
        }
    }
}
