/*
 * Distribution task that passes its task and lock names to the base class unchanged.
 */
namespace Garrora
{
    public class ManualDistributionTask : DistributionTaskBase
    {
        #region Constructor
        public ManualDistributionTask(
            string taskName,
            string lockName) : base(taskName, lockName)
        {
        }
        #endregion

        /// <summary>
        /// Always returns true; no schedule or state is checked.
        /// </summary>
        public override bool RunNow()
        {
            return true;
        }
    }
}
