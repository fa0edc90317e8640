/*
 * Lists the password policy rules, each with a fixed numeric value.
 */
namespace Garrora
{
    public enum PasswordPolicyOption
    {
        RequireMinLength = 0,
        RequireMixedCase = 1,
        RequireNumberAlphaMix = 2,
        BanDictionary = 3,
        RequireDifferentToUserName = 4
    }
}
