namespace Garrora.Interfaces
{
    /// <summary>
    /// Marks a report result type whose results can be drawn as a chart.
    /// </summary>
    public interface IChartSupport
    {
    }
}
