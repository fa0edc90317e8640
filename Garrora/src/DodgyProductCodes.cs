/*
 * Passes each product code in the fixed DeactivateTheseCodes list to Activation.Deactivate, in
 * list order.
 */
using Core.Licensing;
using Garrora.Data;

namespace Garrora
{
    public class DodgyProductCodes
    {
        public void CheckAndDeactivate()
        {
            foreach (string dodgyCode in DeactivateTheseCodes )
            {
                Activation.Deactivate(dodgyCode);
            }
        }
        public string[] DeactivateTheseCodes = new string[] { "12345", "XXXX-XXXX-XXXX-XXXX" };
    }
}
