
/*
 * Exposes a read-only TPropertyCriteriaGroup named DefaultCondition.
 */
namespace Garrora.Interfaces
{
    public interface IHasDefaultPropertyCondition
    {
        TPropertyCriteriaGroup DefaultCondition { get; }
    }
}
