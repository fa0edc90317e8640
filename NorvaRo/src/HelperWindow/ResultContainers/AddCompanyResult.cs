/*
 * Carries the company, address and contact chosen in a helper window and turns them into lookup
 * results. The record for each lookup step is picked by the step's position. Step 0 is treated as
 * primary and supplies the result's ID and display name.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;


namespace NorvaRo.HelperWindow.ResultContainers
{
    public class AddCompanyResult : HelperWindowResult
    {
        public TCompany Company { get; set; }
        public TAddress Address { get; set; }
        public TContact Contact { get; set; }

        /// <summary>
        /// Index 0 gives Company, 1 gives Address and 3 gives Contact. Any other index, 2 included,
        /// gives null, and a null record adds nothing to the result.
        /// </summary>
        private TBase objectFromindex(int indeX)
        {
            switch (indeX)
            {
                case 0:
                    return Company;
                case 1:
                    return Address;
                case 3:
                    return Contact;
            }
            return null;
        }

        public override Lookup.LookupResult ProcessStep(LookupStep step, PropertyMap map, int index)
        {
            Lookup.LookupResult resultcontainer = new Lookup.LookupResult();
            PopulateDataFromCurrentStep(objectFromindex(index), step, resultcontainer, index == 0);
            return resultcontainer;
        }

        public override Lookup.LookupResult ProcessLookup(LookupProcess p, PropertyMap map, bool processInputParam = true)
        {
            Lookup.LookupResult resultcontainer = new Lookup.LookupResult();


            for (int x = 0; x < p.Steps.Count; x++)
            {
                PopulateDataFromCurrentStep(objectFromindex(x), p.Steps[x], resultcontainer, x == 0);
            }

            return resultcontainer;
        }
    }

}
