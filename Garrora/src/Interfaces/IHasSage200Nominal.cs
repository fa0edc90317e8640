/*
 * Holds settable Sage 200 cost centre and department strings.
 */
namespace Garrora.Interfaces
{
    public interface IHasSage200Nominal
    {
        string Sage200CostCentre { get; set; }

        string Sage200Dept { get; set; }
    }
}
