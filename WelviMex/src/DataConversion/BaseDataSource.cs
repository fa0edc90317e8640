/*
 * Declares three enums: certificate option types, contact name fields and contact item types.
 */
using Garrora.Data;

namespace WelviMex.DataConversion
{
    public enum eCertificateOptionsType { Observation, TypesOfWiring, ReferenceMethods, ProtectedDevices }

    public enum eContactField { Salutation, FirstName, MiddleName, Surname }

    public enum eContactItemTypes { Unknown, URL, Email, Fax, Telephone }



}
