using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;

namespace Garrora.CertificateBuilder.Core.Processors
{
    public class CertificateProcess
    {
        public static class SignatureInstances
        {
            /// <summary>
            /// A copied certificate gets its own signature instances: a signature property that
            /// points at an instance is pointed at a new instance of the same signature.
            /// </summary>
            public static void CreateNewSignatureInstancesFromDbProperty(TCertificateData data, GarroraProperty property)
            {
                GarroraDBProperty dbProp = property as GarroraDBProperty;
                if (dbProp == null || dbProp.GarroraID <= 0 || dbProp.GarroraClassType != typeof(TSignatureInstance).Name)
                {
                    return;
                }
                TSignatureInstance original = new TSignatureInstance(dbProp.GarroraID, TBase.eReadOptions.AnyButDraft);
                TSignatureInstance instance = new TSignatureInstance();
                instance.SignatureID = original.SignatureID;
                instance.Add();
                instance.Update();
                dbProp.GarroraID = instance.ID;
            }
        }
    }
}
