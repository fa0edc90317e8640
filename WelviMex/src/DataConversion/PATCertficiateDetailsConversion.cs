/*
 * Reads the PATJobDetails rows of one old certificate (one per tested appliance) and returns them
 * as GarroraListRow objects for embedding in the converted certificate. GetMap joins the plain
 * field mappings with two dynamic mappings that turn the Visual and Polarity results into
 * booleans. It opens a reader for the given certificate ID, passes it with the mappings to
 * CertificatePropertyMapHelper, and closes it. ForeignDataColumn names CertID as the column that
 * links detail rows to their certificate.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace WelviMex.DataConversion
{
    using System.Data.Common;
    using System.Runtime.CompilerServices;

    using Garrora.CertificateBuilder.Core.CertificateCore;
    using WelviMex.Importing_and_Converting.Import_New;
    public class PATCertficiateDetailsConversion : JSONConversionBase
    {
        public override string SourceTable
        {
            get
            { return "PATJobDetails"; }
        }

        public override string ForeignDataColumn
        {
            get
            {
              
                return "CertID";
            }
        }


        /// <summary>
        /// Only a source connection is set, because GetMap only reads from the old database.
        /// </summary>
        public PATCertficiateDetailsConversion(IConnectionSpec sourceConnection)
            : base()
        {
            SourceConnection = sourceConnection;
        }

        /// <summary>
        /// The dynamic mappings are added after the plain ones; the reader is closed once the rows
        /// are built, and the rows are returned to the caller.
        /// </summary>
        public List<GarroraListRow> GetMap(int certID)
        {                  
            List<MapBase> mapping = GetSpecificMap();
            mapping.AddRange(GetDynmaicMappings());

            DbDataReader reader = GenerateSourceReader(mapping, certID);

            var rows = CertificatePropertyMapHelper.PopulatePatCertDetails(reader,mapping);
            reader.Close();
            return rows;
        }
        /// <summary>
        /// Most fields keep their names; ApplianceReference becomes AssetNo, Description becomes
        /// Desc and EarthContinuity becomes BondContinuity.
        /// </summary>
        public override List<MapBase> GetSpecificMap()
        {
            return new List<MapBase>()
            {
                   new FieldMapping("TestDate"),
                   new FieldMapping("ApplianceReference","AssetNo"),
                   new FieldMapping("SerialNumber"),
                   new FieldMapping("Description","Desc"),
                   new FieldMapping("Location"),
                   new FieldMapping("RatedLoad"),
                   new FieldMapping("Voltage"),
                   new FieldMapping("Class"),
                   new FieldMapping("FuseRating"),
                   new FieldMapping("EarthContinuity","BondContinuity"),
                   new FieldMapping("Insulation"),
                   new FieldMapping("MeasuredLoad"),
                   new FieldMapping("Leakage"),
                   new FieldMapping("PortableRCD"),
                   new FieldMapping("RetestDate"),
                   new FieldMapping("Notes"),
                   new FieldMapping("PassFail"),
                   new FieldMapping("TouchLeakage"),
                   new FieldMapping("SubLeakage"),
                   new FieldMapping("FlashTest"),
                   new FieldMapping("LoadTest"),
                   new FieldMapping("Clamp"),
                   new FieldMapping("RCD1"),
                   new FieldMapping("RCD5"),
                   new FieldMapping("RetestPeriod"),
                   new FieldMapping("LeakageCurrent"),            
                   new FieldMapping("DisplayOrder"),
            };
        }

        /// <summary>
        /// Both mappings give true only for the exact, case-sensitive text "Pass". "pass", "Fail",
        /// an empty string or a non-string value all give false.
        /// </summary>
        public List<MapBase> GetDynmaicMappings()
        {
            return new List<MapBase>()
            {
                 new DynamicFieldMapping((s) =>
                 {
                     bool poleValue = false;

                     // The as cast yields null for DBNull or any non-string value, which leaves
                     // the result false.
                     string stringValue = s as string;
                     if (stringValue != null)
                     {
                        if (stringValue.Equals("Pass") )
                            poleValue = true;
                    else
                        poleValue = false;
                     }
                     return poleValue;
                 },"Visual","Visual"),

                 new DynamicFieldMapping((s) =>
                 {
                     bool poleValue = false;
                     string stringValue = s as string;
                     if(stringValue!=null)
                     {
                         if(stringValue.Equals("Pass"))
                          poleValue = true;
                         else
                          poleValue = false;
                     }

                     return poleValue;
                 }, "Polarity","Polarity")
            };
        }
    }
}
