/*
 * Fixed texts for failures to create or open a database and for a lack of free licences, kept as
 * constants so every caller shows the same wording.
 */
namespace Core.Res
{
    /// <summary>
    /// The messages shown when a database cannot be connected to or created.
    /// </summary>
    public static class Messages
    {
        public const string SuppliedPasswordNotStrongEnough = "The database could not be created: the password supplied is not strong enough for SQL Server. Use a longer password that mixes letters, numbers and symbols.";
        public const string CannotCreateUsersInSQL2000 = "The database could not be created: users cannot be created on SQL Server 2000. Use a later version of SQL Server.";
        /// <summary>
        /// This one ends in a yes/no question, so it fits a prompt with those answers.
        /// </summary>
        public const string AccessDBError = "The database could not be opened. It may be damaged.\n\nWould you like to restore it from a backup?";
        public const string NoFreeLicences = "There are no free licences: every licence is in use. Close the program on another computer, or buy more licences.";
    }
}
