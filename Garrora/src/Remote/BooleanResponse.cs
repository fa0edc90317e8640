/*
 * Wraps a single boolean result in a type derived from Garrora4RemoteSerialisable.
 */
using Garrora.Remote;
using System.Data.SqlClient;
using System.Net.Http;
using System.Xml.Serialization;

namespace Garrora.Remote
{
    public class BooleanResponse : Garrora4RemoteSerialisable
    {
        public bool Value { get; set; }
    }
}
