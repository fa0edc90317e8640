/*
 * Turns one record of any TBase type into lookup results. Every step in the process reads from
 * that same record, step 0 supplies the primary ID and name, and the property map is not
 * consulted.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;
using System.Linq;

namespace NorvaRo.HelperWindow.ResultContainers
{
    public class BasicResult<T> : HelperWindowResult where T : TBase
    {
        private T valueObject;

        public BasicResult(T valueObject)
        {
            this.valueObject = valueObject;
        }

        public override Lookup.LookupResult ProcessLookup(LookupProcess p, PropertyMap map, bool processInputParam)
        {
            Lookup.LookupResult resultcontainer = new Lookup.LookupResult();

            for (int x = 0; x < p.Steps.Count; x++)
            {
                PopulateDataFromCurrentStep(valueObject, p.Steps[x], resultcontainer, x == 0);
            }

            return resultcontainer;
        }

        /// <summary>
        /// Single steps give an empty result.
        /// </summary>
        public override Lookup.LookupResult ProcessStep(LookupStep step, PropertyMap map, int index)
        {
            return new Lookup.LookupResult();
        }
    }
}
