/*
 * Writes one Entity to a stream as XML under its runtime type, and reads one back by trying each
 * type in DesilaizerType until one succeeds. Deserialise handles only the XML mode; it returns
 * null for any other mode.
 */
using Garrora.Printing.Shared;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Entities;
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;

namespace Garrora.Printing.Serialisation
{
    public class EntitySerialiser<T> where T:Entity
    {
        /// <summary>
        /// Candidate types for reading, tried in list order; an entity type not listed here cannot
        /// be read back, because no serializer will match its root element.
        /// </summary>
        public static List<Type> DesilaizerType { get; set; } = 
            new List<Type>()
            {
                typeof(RootEntity),
                typeof(LineEntity),
                typeof(RectangleEntity),
                typeof(TextEntity)
            };

        public static void Serialise(eSeriliserMode mode, Stream stream, T e)
        {
            switch (mode)
            {
                case eSeriliserMode.XML:
                    SerialiseXML(stream, e);
                    break;
                case eSeriliserMode.Json:
                    SerialiseJSON(stream, e);
                    break;
            }
        }

        public static object Deserialise(eSeriliserMode mode, Stream stream)
        {
            switch (mode)
            {
                case eSeriliserMode.XML:
                    return DeSerialiseXML(stream);
            }

            return null;
        }

        private static void SerialiseXML(Stream s, Entity e)
        {
            // Uses the object's runtime type, so the root element names the concrete entity class;
            // this is what lets the reader pick the matching serializer.
            var serialiser = new XmlSerializer(e.GetType());
            serialiser.Serialize(s, e);
        }
        private static object DeSerialiseXML(Stream s)
        {
            // FromTypes gives one serializer per listed type. Each attempt rewinds the stream
            // first. A serializer for the wrong type throws because the root element does not
            // match, the error is printed and the next serializer is tried. Null means no type
            // matched.
            var list = XmlSerializer.FromTypes(DesilaizerType.ToArray());
            foreach(XmlSerializer serialiser in list)
            {
                try
                {
                    s.Seek(0, SeekOrigin.Begin);
                    object e = serialiser.Deserialize(s);
                    if (e != null)
                        return e;
                } catch(Exception e)
                {
                    System.Console.WriteLine(e.ToString());
                }
            }

            return null;
        }
        private static void SerialiseJSON(Stream s, Entity e)
        {
            List<Type> list = new List<Type>()
                {
                    typeof(LineEntity),
                    typeof(RectangleEntity),
                    typeof(TextEntity)
                };

            DataContractJsonSerializer serialiser = new DataContractJsonSerializer(typeof(Entity), list);
            throw new NotImplementedException("json serialisation not implements yet");
        }
    }
}
