/*
 * Queue filters: queued only, unqueued only, either, or unqueued and active.
 */
namespace Garrora
{
    public enum eQueuedStatus
    {
        QueuedOnly,
        UnqueuedOnly,
        Either,
        UnqueuedAndActiveOnly
    }
}
