using Garrora.Property_Change_V2;

namespace Garrora.Interfaces
{
    /// <summary>
    /// The property condition that applies when none has been set.
    /// </summary>
    public interface IHasDefaultPropertyCondition
    {
        TPropertyCriteriaGroup DefaultCondition { get; }
    }
}
