
/*
 * Ping age windows, widening from last5mins (0) to all (4).
 */
namespace Garrora
{
    public enum ePingAge
    {
        last5mins = 0,

        last15mins=1,

        lastHour = 2,

        today = 3,

        all =4
    }
}
