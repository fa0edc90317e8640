namespace Garrora.Accounting.Providers.Sage50
{
    /// <summary>
    /// Holds one project cost code as read from the accounting package; both strings stay null
    /// until set.
    /// </summary>
    public class SageProjectCostCode
    {
        /// <summary>
        /// Sage(868898689)  The reference of the Cost Code.
        /// </summary>
        public string Reference { get; set; }
        /// <summary>
        /// Sage(-1387605803)  The description of the Cost Code.
        /// </summary>
        public string Description { get; set; }
    }
}
