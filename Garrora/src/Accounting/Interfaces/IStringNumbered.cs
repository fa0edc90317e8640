using System;

namespace Garrora.Accounting.Interfaces
{
    /// <summary>
    /// Represents objects that have a string Number
    /// </summary>
    public interface IStringNumbered
    {
        /// <summary>
        /// Gets or sets the number
        /// </summary>
        String Number { get; set; }
    }
}
