/*
 * Public holiday regions; NONE comes last with the value 5.
 */
namespace Garrora
{
    public enum ePublicHolidaySet
    {
        England, Scotland, Wales, Ireland, NorthernIreland, NONE
    }
}
