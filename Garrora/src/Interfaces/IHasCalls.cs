/*
 * Exposes TCall records, a way to create a call of a given type, a description and
 * ClearCallCachedFlag.
 */
namespace Garrora.Interfaces
{
    public interface IHasCalls
    {
        void ClearCallCachedFlag();
        System.Collections.Generic.List<Garrora.Data.TCall> Calls { get; }
        Garrora.Data.TCall CreateCall(Garrora.Data.TCall.eCallType callType);
        string FriendlyDescription { get; }
        int ID { get; }
    }
}
