/*
 * Carries a new site's address plus the company it belongs to. Only the first lookup step reads a
 * record (Address), and that step can also point a foreign-key property in the property map at the
 * company.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;


namespace NorvaRo.HelperWindow.ResultContainers
{
    public class AddSiteResult : HelperWindowResult
    {
        public TAddress Address { get; set; }
        public TContact Contact { get; set; }
        public int CompanyID { get; set; }
        public TCompany Company { get; set; }

        private TBase objectFromindex(int indeX)
        {
            switch (indeX)
            {
                case 0:
                    return Address;
            }
            return null;
        }

        public override Lookup.LookupResult ProcessLookup(LookupProcess p, PropertyMap map, bool processInputParam = true)
        {
            Lookup.LookupResult resultcontainer = new Lookup.LookupResult();

            for (int x = 0; x < p.Steps.Count; x++)
            {
                PopulateDataFromCurrentStep(objectFromindex(x), p.Steps[x], resultcontainer, x == 0);
                // Runs only on step 0, only when the caller allows input params and the step has
                // any, and uses just the first param.
                if (x == 0 && processInputParam && p.Steps[x].InputParams != null && p.Steps[x].InputParams.Count > 0)
                {
                    //Populates company address details in createnewaddress
                    LookupParam param = p.Steps[x].InputParams[0];
                    if (map.FindProperty(param.PropertyName) is GarroraDBProperty)
                    {
                        GarroraDBProperty addressFK = map.FindProperty(param.PropertyName) as GarroraDBProperty;
                        // Rewrites the property only when it holds a different ID. For example,
                        // GarroraID 7 with CompanyID 12 becomes 12 and takes the company's
                        // DisplayName, or null when Company is unset.
                        if (addressFK != null && addressFK.GarroraID != CompanyID)
                        {
                            addressFK.GarroraID = CompanyID;
                            addressFK.setValue(Company?.DisplayName, false);
                        }
                    }
                }
            }

            return resultcontainer;
        }

        /// <summary>
        /// Single steps are not handled for sites, so an empty result comes back.
        /// </summary>
        public override Lookup.LookupResult ProcessStep(LookupStep step, PropertyMap map, int index)
        {
            return new Lookup.LookupResult();
        }
    }

}
