/*
 * Holds the counts for one user in the support statistics: the user, how many items they closed
 * and how many are in progress.
 */
using Garrora.Data;

namespace Garrora.Containers
{
    public class TUserStat
    {
        private TUser _User;
        private int _CloseCount;
        private int _InProgress;

        public int InProgress
        {
            get { return _InProgress; }
            set { _InProgress = value; }
        }

        public TUser User
        {
            get { return _User; }
            set { _User = value; }
        }

        public int CLoseCount
        {
            get { return _CloseCount; }
            set { _CloseCount = value; }
        }
    }
}
