namespace Garrora
{
    /// <summary>
    /// One product flavour: the name shown for it and its number (the agent recorded on the rows
    /// it adds and changes), and the major and minor flavour it stands for once a program runs
    /// as it.
    /// </summary>
    public class FlavourInfo
    {
        public string DisplayName { get; set; }
        public int Index { get; set; }
        public Core.eMajorFlavour Major { get; set; } = Core.eMajorFlavour.NotSet;
        public Core.eMinorFlavour Minor { get; set; } = Core.eMinorFlavour.NotSet;
        /// <summary>
        /// Whether running as this flavour takes a licence seat; every flavour does unless set
        /// otherwise.
        /// </summary>
        public bool RequiresLicense { get; set; } = true;

        public FlavourInfo() : this("", 0)
        {
        }

        public FlavourInfo(string displayName, int index)
        {
            DisplayName = displayName;
            Index = index;
        }
    }
}
