/*
 * Contract exposing one parameterless RefreshRequest method with no return value.
 */
namespace WelviMex.Views
{
    public interface IHasRefreshRequest
    {
        void RefreshRequest();
    }
}
