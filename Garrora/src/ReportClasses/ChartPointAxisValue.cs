/*
 * Empty axis marker types, and ChartPointAxisValue<T> only carries a type T.
 */
namespace Garrora.ReportClasses
{
    public class ChartPointAxisValueBase
    {
        
    }

    public class ChartPointAxisValue<T> : ChartPointAxisValueBase
    {
        
    }


}
