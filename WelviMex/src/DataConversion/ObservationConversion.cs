/*
 * Copies three lookup tables from the source database into the shared CertificateOptions table,
 * and each class stamps its rows with its own eCertificateOptionsType literal. Each
 * ConvertSpecificData stores a new lookup under its own key, opens a reader over the columns named
 * in GetSpecificMap, and passes every row to ProcessRow with that lookup. The reader is closed and
 * disposed in a finally block. The old source ID goes into PreviouslyAllocatedID, and the source
 * columns become a Key and Value pair.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Data;


namespace WelviMex.DataConversion
{
    /// <summary>
    /// Copies the default observation texts into CertificateOptions, tagged as the Observation
    /// type. The old ID is kept as PreviouslyAllocatedID.
    /// </summary>
    public class ObservationConversion : ConversionBase
    {
        public override string SourceTable => "ObservationDefaults";
        public override string DestinationTable => "CertificateOptions";

        public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
        {
            var distributionBoards = new Dictionary<int, IDGroupingItemBase>();
            // Each conversion registers an empty lookup under its own key, and ProcessRow fills it
            // in. Other conversions look up those keys by this exact spelling.
            conversionLookupDictionary["Observastions->CertificateOptions"] = distributionBoards;

            var map = GetSpecificMap();

            // The null argument asks for no columns beyond those in the map. IDsToGet is passed
            // on, so a list limits which source rows are read.
            var sourceReader = GenerateSourceReader(map, sourceConnection, null, IDsToGet);
            try
            {
                while (sourceReader.Read())
                {
                    // The lookup is fetched back from the shared dictionary. It is the same
                    // instance that was stored just above, so rows recorded here are visible under
                    // the key.
                    base.ProcessRow(sourceReader, conversionLookupDictionary["Observastions->CertificateOptions"],
                        destinationConnection, false);
                }
            }
            finally
            {
                // Running in finally means the reader is released even when ProcessRow throws
                // partway through the rows.
                sourceReader.Close();
                sourceReader.Dispose();
            }
        }

        public override List<MapBase> GetSpecificMap()
        {
            return new List<MapBase>
            {
                new FieldMapping("ID", "PreviouslyAllocatedID"),
                new LiteralFieldMapping(eCertificateOptionsType.Observation,"Type"),
                new FieldMapping("NewCode",               "Key"),
                new FieldMapping("Observation",           "Value")
            };
        }
    }

    /// <summary>
    /// Same pattern as the observations, with RefMethod as the key and Description as the value.
    /// </summary>
    public class ReferenceMethodsConversion : ConversionBase
    {
        public override string SourceTable => "ReferenceMethods";

        public override string DestinationTable => "CertificateOptions";

        public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
        {
            var distributionBoards = new Dictionary<int, IDGroupingItemBase>();
            // The key must differ from the other conversions' keys, because assigning to an
            // existing key replaces that conversion's lookup.
            conversionLookupDictionary["ReferenceMethods->CertificateOptions"] = distributionBoards;

            var map = GetSpecificMap();

            var sourceReader = GenerateSourceReader(map, sourceConnection, null, IDsToGet);
            try
            {
                // Unlike the board and reminder conversions, this loop raises no DataImported
                // progress event.
                while (sourceReader.Read())
                {
                    base.ProcessRow(sourceReader, conversionLookupDictionary["ReferenceMethods->CertificateOptions"],
                        destinationConnection, false);
                }
            }
            finally
            {
                sourceReader.Close();
                sourceReader.Dispose();
            }
        }

        public override List<MapBase> GetSpecificMap()
        {
            return new List<MapBase>
            {
                new FieldMapping("ID", "PreviouslyAllocatedID"),
                new LiteralFieldMapping(eCertificateOptionsType.ReferenceMethods,"Type"),
                new FieldMapping("RefMethod",       "Key"),
                new FieldMapping("Description",     "Value")
            };
        }
    }

    /// <summary>
    /// Same pattern as the observations, with the wiring Code as the key.
    /// </summary>
    public class TypesOfWiringConversion: ConversionBase
    {
        public override string SourceTable => "TypesOfWiring";

        public override string DestinationTable => "CertificateOptions";

        public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
        {
            var distributionBoards = new Dictionary<int, IDGroupingItemBase>();
            conversionLookupDictionary["TypesOfWiring->CertificateOptions"] = distributionBoards;

            var map = GetSpecificMap();

            var sourceReader = GenerateSourceReader(map, sourceConnection, null, IDsToGet);
            try
            {
                while (sourceReader.Read())
                {
                    base.ProcessRow(sourceReader, conversionLookupDictionary["TypesOfWiring->CertificateOptions"],
                        destinationConnection, false);
                }
            }
            finally
            {
                sourceReader.Close();
                sourceReader.Dispose();
            }
        }

        public override List<MapBase> GetSpecificMap()
        {
            // The wiring Code becomes the Key as it is. If two source rows share a Code, both are
            // written with the same Key, because nothing here removes duplicates.
            return new List<MapBase>
            {
                new FieldMapping("ID", "PreviouslyAllocatedID"),
                new LiteralFieldMapping(eCertificateOptionsType.TypesOfWiring,"Type"),
                new FieldMapping("Code",       "Key"),
                new FieldMapping("Description",     "Value")
            };
        }

    }
}
