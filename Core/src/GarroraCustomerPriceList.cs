/*
 * Computes a licence total from one or two base prices, with special rules for two flavour pairs.
 */
namespace Core
{
    public static class GarroraCustomerPriceList
    {
        public static decimal CalculateTotal(decimal basePrice, decimal secondaryBasePrice, eMajorFlavour major, eMinorFlavour minor, int licences)
        {
            decimal returnValue = 0;
            // Zero licences give 0 whatever the flavour.
            if (licences != 0)
            {
                // For this pair the first two licences together cost secondaryBasePrice and each
                // further licence costs basePrice. With secondary 100 and base 20, 5 licences cost
                // 100 + 3 * 20 = 160, 1 or 2 licences cost 100, and a negative count costs 0.
                if (major == eMajorFlavour.Garrora4 && minor == eMinorFlavour.GarroraService)
                {
                    if (licences > 2)
                    {
                        returnValue = secondaryBasePrice + ((licences - 2) * basePrice);
                    }
                    else if (licences > 0)
                    {
                        returnValue = secondaryBasePrice;
                    }
                    else
                    { returnValue = 0; }
                }
                else if (major == eMajorFlavour.Tablet && minor == eMinorFlavour.Certification_ELLATRA)
                {
                    // One licence is free here: 3 licences at 20 cost 2 * 20 = 40.
                    returnValue = (licences - 1) * basePrice;
                }
                else
                {
                    returnValue = licences * basePrice;
                }
            }
            return returnValue;
        }
    }
}
