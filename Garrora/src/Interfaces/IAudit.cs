/*
 * Exposes a single read-only string named AuditDescription.
 */
namespace Garrora.Interfaces
{
    public interface IAudit
    {
        #region Properties

        string AuditDescription { get; }

        #endregion Properties
    }
}
