/*
 * Exposes a list of TCertificateData and a single MostRecentCertificate of the same type.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasCertificates
    {
        #region Properties

        List<TCertificateData> Certificates { get; }

        TCertificateData MostRecentCertificate { get; }

        #endregion Properties
    }
}
