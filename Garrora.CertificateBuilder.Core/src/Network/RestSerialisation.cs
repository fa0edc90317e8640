using System.IO;
using Newtonsoft.Json;
using RestSharp.Serializers;

namespace Garrora.CertificateBuilder.Core.Network
{
	/// <summary>
	/// Default serializer for request bodies. Used if you don't specify a serializer.
	/// Default content type is "application/json".
	/// </summary>
	public class RestSerialisation : ISerializer
	{
		private readonly JsonSerializer _serializer;

		/// <summary>
		/// Default serializer
		/// </summary>
		public RestSerialisation()
		{
			ContentType = "application/json";

			_serializer = new JsonSerializer
			{
				MissingMemberHandling = MissingMemberHandling.Ignore,
				NullValueHandling = NullValueHandling.Include,
				DefaultValueHandling = DefaultValueHandling.Include,
			};
		}

		/// <summary>
		/// Default serializer with overload for allowing custom Json.NET settings
		/// </summary>
		public RestSerialisation(JsonSerializer serializer)
		{
			ContentType = "application/json";
			_serializer = serializer;
		}

		/// <summary>
		/// Serialize the object as JSON
		/// </summary>
		/// <param name="obj">Object to serialize</param>
		/// <returns>JSON as String</returns>
		public string Serialize(object obj)
		{
			using (var stringWriter = new StringWriter())
			{
				using (var jsonTextWriter = new JsonTextWriter(stringWriter))
				{
					jsonTextWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
					jsonTextWriter.QuoteChar = '"';

					_serializer.Serialize(jsonTextWriter, obj);

					return stringWriter.ToString();
				}
			}
		}

		/// <summary>
		/// Unused for JSON Serialization
		/// </summary>
		public string DateFormat { get; set; }
		/// <summary>
		/// Unused for JSON Serialization
		/// </summary>
		public string RootElement { get; set; }
		/// <summary>
		/// Unused for JSON Serialization
		/// </summary>
		public string Namespace { get; set; }
		/// <summary>
		/// Content type for serialized content
		/// </summary>
		public string ContentType { get; set; }
	}
}
