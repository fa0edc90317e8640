using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Serialisation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Garrora.CertificateBuilder.Core.Calculation.Calculators
{
    /// <summary>
    /// A protective device of the Max Zs tables: its standard and type, its rating and the highest
    /// earth fault loop impedance (ohms) that still disconnects in time. Type names the concrete
    /// class when stored.
    /// </summary>
    [JsonConverter(typeof(FuseTableConverter))]
    public class FuseContainer
    {
        public string Type
        {
            get { return GetType().AssemblyQualifiedName; }
        }

        /// <summary>
        /// The device as the certificate names it, e.g. "BS EN 60898 Type B".
        /// </summary>
        public string DeviceType { get; set; }
        public double Rating { get; set; }
        /// <summary>
        /// Disconnection time (seconds) the value holds for.
        /// </summary>
        public double DisconnectionTime { get; set; }
        public double MaxZs { get; set; }
    }

    /// <summary>
    /// The Max Zs tables, kept as JSON in the certificate program's data folder.
    /// </summary>
    public class FuseAndBreakerCollection : List<FuseContainer>
    {
        public class FuseAndBreakerException : Exception
        {
            public FuseAndBreakerException(string message, Exception inner) : base(message, inner)
            {
            }
        }

        public static string FileLocation
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Garrora Software", "Certificates"); }
        }

        public const string Filename = "maxzs.json";

        /// <summary>
        /// Reads the tables from FileLocation; no file gives an empty collection.
        /// </summary>
        public static FuseAndBreakerCollection Load()
        {
            return Load(Path.Combine(FileLocation, Filename));
        }

        public static FuseAndBreakerCollection Load(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return new FuseAndBreakerCollection();
            }
            try
            {
                return JsonConvert.DeserializeObject<FuseAndBreakerCollection>(File.ReadAllText(fileName)) ?? new FuseAndBreakerCollection();
            }
            catch (Exception ex)
            {
                throw new FuseAndBreakerException("The Max Zs tables could not be read from " + fileName + ": " + ex.Message, ex);
            }
        }

        public void Save(string fileName)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                File.WriteAllText(fileName, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
            catch (Exception ex)
            {
                throw new FuseAndBreakerException("The Max Zs tables could not be saved to " + fileName + ": " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The device of this type and rating; with a disconnection time given, the one for that
        /// time.
        /// </summary>
        public FuseContainer Find(string deviceType, double rating, double? disconnectionTime = null)
        {
            return this.FirstOrDefault(o => string.Equals(o.DeviceType, deviceType, StringComparison.OrdinalIgnoreCase)
                && o.Rating == rating
                && (disconnectionTime == null || o.DisconnectionTime == disconnectionTime.Value));
        }
    }

    /// <summary>
    /// Looks up the Max Zs of the protective device that the certificate's properties name (type,
    /// rating and, when given, disconnection time) in the Max Zs tables.
    /// </summary>
    public class MaxZSCalculator : CalculatorBase
    {
        private static FuseAndBreakerCollection _tables;

        public string DeviceTypeProperty { get; set; }
        public string RatingProperty { get; set; }
        public string DisconnectionTimeProperty { get; set; }

        [JsonIgnore]
        public static FuseAndBreakerCollection Tables
        {
            get
            {
                if (_tables == null)
                {
                    _tables = FuseAndBreakerCollection.Load();
                }
                return _tables;
            }
            set { _tables = value; }
        }

        /// <summary>
        /// Reads the tables again (after a download replaced the file).
        /// </summary>
        public static void Reload()
        {
            _tables = FuseAndBreakerCollection.Load();
        }

        /// <summary>
        /// The Max Zs, or null when a property is missing or no device matches.
        /// </summary>
        public override object Calculate(PropertyMap map)
        {
            string deviceType = map.FindProperty(DeviceTypeProperty)?.Value?.ToString();
            double rating;
            if (string.IsNullOrWhiteSpace(deviceType) || !double.TryParse(map.FindProperty(RatingProperty)?.Value?.ToString(), out rating))
            {
                return null;
            }
            double? time = null;
            double t;
            if (!string.IsNullOrWhiteSpace(DisconnectionTimeProperty) && double.TryParse(map.FindProperty(DisconnectionTimeProperty)?.Value?.ToString(), out t))
            {
                time = t;
            }
            FuseContainer device = Tables.Find(deviceType, rating, time);
            return device?.MaxZs;
        }
    }
}
