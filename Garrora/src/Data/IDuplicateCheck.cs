using System.Collections.Generic;

namespace Garrora.Data
{
    /// <summary>
    /// An object that can find the records that duplicate it, for the merge screens.
    /// </summary>
    public interface IDuplicateCheck<T>
    {
        /// <summary>
        /// Returns the records that duplicate this one; suppliedList, where given, is searched
        /// in place of the database.
        /// </summary>
        List<T> CheckForDuplicates(List<T> suppliedList);

        string DisplayName { get; }
    }
}
