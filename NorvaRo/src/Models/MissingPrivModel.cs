/*
 * Holds the title, message and link shown when the user lacks a privilege, and tells the view
 * whether the grant button should be visible.
 */
using Garrora.Data;

namespace NorvaRo.Models
{
    public class MissingPrivModel
    {
        public Garrora.TConst.ePriv MissingPriv { get; private set; }
        public string HelpMessage { get; private set; }
        public string HelpURL { get; private set; }
        public string HelpTitle { get; private set; }

        /// <summary>
        /// Not cached: each read checks the current user's ManagePrivileges privilege again.
        /// </summary>
        public bool CanGrant
        {
            get
            {
                return Garrora.TContext.Current.UserInfo.User.HasPrivilege(Garrora.TConst.ePriv.ManagePrivileges);
            }
        }

        public System.Windows.Visibility CanGrantButtonVisibility
        {
            get
            {
                if (!CanGrant)
                {
                    return System.Windows.Visibility.Collapsed;
                }

                return System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// The missing privilege must appear in TPrivilege.GetList(), because its Description is
        /// read from the match without a null check. The title is always "Missing Privilege".
        /// </summary>
        public MissingPrivModel(Garrora.TConst.ePriv missingPriv, string HelpURL)
        {
            MissingPriv = missingPriv;
            this.HelpURL = HelpURL;
            this.HelpTitle = "Missing Privilege";

            var priv = Garrora.Data.TPrivilege.GetList().Find(o=>o.Enum == missingPriv);

            HelpMessage = string.Format("It Looks like you don’t currently have the privilege \"{0}\" You can check your privileges in View > Staff > Privileges providing your login has access to Staff", priv.Description);
        }

        /// <summary>
        /// Takes the caller's message, link and title as given, with no privilege lookup.
        /// </summary>
        public MissingPrivModel(Garrora.TConst.ePriv missingPriv, string HelpMessage, string HelpURL, string HelpTitle)
        {
            MissingPriv = missingPriv;
            this.HelpMessage = HelpMessage;
            this.HelpURL = HelpURL;
            this.HelpTitle = HelpTitle;
        }
    }
}
