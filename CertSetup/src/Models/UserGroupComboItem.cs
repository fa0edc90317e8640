/*
 * Wraps a user-or-group security entry as a combo box item whose Description shows a placeholder
 * prompt when no entry is set.
 */
using NorvaRo.Helpers;

namespace Setup.Models
{
    public class UserGroupComboItem
    {
        public string Description
        {
            get
            {
                // A null entry stands for the unselected state, so the placeholder prompt is shown
                // instead.
                if (UserGroupSecurity != null)
                {
                    return UserGroupSecurity.Description;
                }
                else
                {
                    return "<select group or user>";
                }
            }
        }

        public WindowsUsersHelper.UserGroupSecurity UserGroupSecurity
        {
            get;
            private set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="userGroupSecurity"></param>
        public UserGroupComboItem(WindowsUsersHelper.UserGroupSecurity userGroupSecurity)
        {
            this.UserGroupSecurity = userGroupSecurity;
        }
    }
}
