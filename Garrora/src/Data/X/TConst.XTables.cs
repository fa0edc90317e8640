namespace Garrora
{
    public partial class TConst
    {
        /// <summary>The job table's bracketed name, as ForeignTable columns hold it, for the X
        /// layer's precache and join attributes, which need a constant.</summary>
        public const string TableJob = "[Job]";
    }
}
