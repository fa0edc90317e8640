/*
 * Exposes a single read-only IsTemplate flag.
 */
namespace Garrora.Interfaces
{
    public interface IHasTemplates
    {
        #region Properties

        bool IsTemplate { get; }

        #endregion Properties
    }
}
