/*
 * Declares a settings contract with load, cancel, a bool-returning save and a changed flag.
 */
namespace WelviMex.Controls_and_Objects.Interfaces
{
    public interface IDefaultSettings
    {
        bool IsChanged { get; set; }
        void LoadSettings();
        bool SaveSettings();
        void CancelSettings();
    }
}
