/*
 * Holds settable strings for the Sage nominal code and the Sage 200 cost centre and department.
 */
namespace Garrora.Interfaces
{
    public interface IHasNominalCode
    {
        string SageNominalCode { get; set; }

        string Sage200CostCentre { get; set; }

        string Sage200Dept { get; set; }
    }
}
