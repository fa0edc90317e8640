/*
 * Groups several ObjectModelDefinitions into one Garrora4RemoteSerialisable container. The list
 * starts empty, not null, so items can be added at once.
 */
using Garrora.Remote;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Http;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace Garrora.Remote
{
    public class ModuleDefinitions : Garrora4RemoteSerialisable
    {
        public List<ObjectModelDefinitions> FieldDefinitionsItems { get; set; } = new List<ObjectModelDefinitions>();

    }
}
