using System;

namespace Garrora.MSGraph
{
    /// <summary>
    /// Which permission sets a sign-in asks for; they combine. Standard (no flag) asks for the
    /// standard scopes alone.
    /// </summary>
    [Flags]
    public enum MSGraphClientScopes
    {
        Standard = 0,
        Calendar = 1,
        Mail = 2,
        File = 4
    }
}
