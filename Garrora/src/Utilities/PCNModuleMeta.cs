using System;

namespace Garrora.Utilities
{
    /// <summary>
    /// Describes one kind of project, contact, address or company entry. SubType stays null when
    /// there is no more specific type.
    /// </summary>
    public class PCNModuleMeta
    {
        public string FriendlyName { get; private set; }
        public string AddNewDescriptor { get; set; }
        public Type SubType { get; private set; }

        /// <summary>
        /// Create a project, contact, address or company.
        /// </summary>
        /// <param name="subType">The sub-type eg CommercialProject</param>
        public PCNModuleMeta(string friendlyName, Type subType = null)
        {
            FriendlyName = friendlyName;
            SubType = subType;
        }
    }
}
