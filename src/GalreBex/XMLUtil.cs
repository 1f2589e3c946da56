using Mono.Data.Sqlite;
using System;
using System.IO;
using System.Xml.Serialization;
using static GalreBex.StringExtensions;
using static GalreBex.Logger;

namespace GalreBex
{
    /// <summary>
    /// StringWriter reports UTF-16 by default, which would be written into the XML declaration;
    /// this makes the declaration say UTF-8.
    /// </summary>
    public class Utf8StringWriter : StringWriter
    {
        public override System.Text.Encoding Encoding => System.Text.Encoding.UTF8;
    }

    public static class XMLUtil
    {
        /// <summary>
        /// Generic function to get a deserialized xml object of type T. Throws an InvalidOperationException if string not xml.
        /// </summary>
        /// <typeparam name="T">Desired output object representation</typeparam>
        /// <param name="xml">A serialized xml string</param>
        public static T? DeserializeObject<T>(string xml)
        {
            XmlSerializer mySerializer = new XmlSerializer(typeof(T));
            // Adds a UTF-8 declaration when none is present; a null xml throws here.
            if (!xml.StartsWith("<?xml"))
            {
                xml = @"<?xml version=""1.0"" encoding=""UTF-8""?>" + xml;
            }
            using (StringReader reader = new StringReader(xml))
            {
                return (T?)mySerializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Returns an xml serialized string from a given object.
        /// </summary>
        public static string SerializeObject<T>(T obj)
        {
            try
            {
                XmlSerializer mySerializer = new XmlSerializer(typeof(T));
                using (var stringWriter = new Utf8StringWriter())
                {
                    mySerializer.Serialize(stringWriter, obj);
                    return stringWriter.ToString();
                }
            }
            catch (Exception e)
            {
                Debug(e, "DEBUG");
                throw;
            }
        }

        /// <summary>
        /// Deserialize an object from an input stream.
        /// </summary>
        public static T? DeserializeObject<T>(Stream stream)
        {
            XmlSerializer mySerializer = new XmlSerializer(typeof(T));
            return (T?)mySerializer.Deserialize(stream);
        }
    }
}
