/*
 * Lets callers stop, or obtain, an object's email refresh thread.
 */
using System.Threading;

namespace Garrora
{
    public interface IHasEmailRefreshThread
    {
        void StopEmailRefreshThread();
        Thread GetEmailRefreshThread();
    }
}
