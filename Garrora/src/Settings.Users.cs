/*
 * Holds two user-account policy settings, read and written straight through TGlobalSetting under
 * the "USERS" section with no caching; the enum-valued one is stored as the text of its member
 * name.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using Garrora;
using Garrora.Data;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace Garrora
{
    public partial class Settings
    {
        public class Users
        {
            public static bool UsersCanChangeOwnPassword
            {
                get
                {
                    return TGlobalSetting.Read("USERS", "UsersCanChangeOwnPassword", false);
                }
                set
                {
                    TGlobalSetting.Write("USERS", "UsersCanChangeOwnPassword", value);
                }
            }
            public static TPasswordPolicy.ePasswordStrength MinimumPasswordStrength
            {
                get
                {
                    TPasswordPolicy.ePasswordStrength eSTR = TPasswordPolicy.ePasswordStrength.Medium;
                    // The key is spelled "MinimunPasswordStrength" in both accessors, so renaming
                    // it in only one place would split reads from writes.
                    string sSTR = TGlobalSetting.Read("USERS", "MinimunPasswordStrength", TPasswordPolicy.ePasswordStrength.Medium.ToString());

                    try
                    {
                        // If the stored text is neither a member name nor a number, Enum.Parse
                        // throws and the Medium value assigned above is returned; name matching is
                        // case-sensitive.
                        eSTR = (TPasswordPolicy.ePasswordStrength)Enum.Parse(typeof(TPasswordPolicy.ePasswordStrength), sSTR);
                    }
                    catch
                    { }
                    return eSTR;
                }
                set
                {
                    TGlobalSetting.Write("USERS", "MinimunPasswordStrength", value.ToString());
                }
            }
        }
    }
}
