/*
 * Groups an accounting object, an IStringNumbered value and a PostFeedbackContainer into one value
 * type whose properties are set through the constructor.
 */
namespace Garrora.Accounting.Providers.Xero2.Helpers
{
    using Garrora.Accounting.Interfaces;
    using Garrora.Containers;

    public struct PostedAccountsItemContainer
    {
        public IAccountingObject IAccountingObject { get; private set; }
        public IStringNumbered IStringNumbered { get; private set; }
        public PostFeedbackContainer PostFeedbackContainer { get; private set; }

        /// <summary>
        /// Arguments are stored as given with no null checks, and a default instance leaves all
        /// three properties at their default values.
        /// </summary>
        public PostedAccountsItemContainer(IAccountingObject IAco, IStringNumbered iSn, PostFeedbackContainer pfc)
        {
            IAccountingObject = IAco;
            IStringNumbered = iSn;
            PostFeedbackContainer = pfc;
        }
    }
}
