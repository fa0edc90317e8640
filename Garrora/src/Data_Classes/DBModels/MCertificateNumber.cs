/*
 * Lists each certificate type code that has numbers, paired with its verified template's schema,
 * description, short code and colour.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Data_Classes.DBModels
{
    public class MCertificateNumber : MBase
    {
        public string SchemaGUID { get; set; }
        public string TypeCode { get; set; }
        public string Description { get; set; }
        public string ShortCode { get; set; }
        public string BaseColourHex { get; set; }
        public new static List<MCertificateNumber> GetDistictNumbers()
        {
            // The join on SchemaGuid repeats template columns once per number row, and DISTINCT
            // collapses those into one row per combination. Rows with a null or empty TypeCode are
            // dropped.
            string select = "select distinct TypeCode,  VerifiedTemplate.BaseColourHex, VerifiedTemplate.SchemaGUID, VerifiedTemplate.Description, VerifiedTemplate.ShortCode from CertificateNumber\r\n            inner join VerifiedTemplate on (Certificatenumber.SchemaGuid = VerifiedTemplate.SchemaGuid) where (TypeCode is Not Null and TypeCode <> '')";
            MDBGetter<MCertificateNumber> g = new MDBGetter<MCertificateNumber>();
            return g.GetList(select);
        }

    }

}
