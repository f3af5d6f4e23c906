using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Evribex.Tracking.Logistic.Mobile.Storage
{
    class SerializationHelper
    {
        /// <summary>
        /// Serializes an object.
        /// Call it by Serialize{Type}(Object);
        /// </summary>
        /// <typeparam name="T">Class type of the object to Serialize.</typeparam>
        /// <param name="toSerialize">Class object of which the Serialization has to be done.</param>
        /// <param name="extraTypes">Names of the types to be added to the serialized file.</param>
        /// <returns>XML string.</returns>
        public static String Serialize<T>(T toSerialize, params Type[] extraTypes)
        {
            // The runtime type is used instead of T so that the members of derived types are
            // written; a null object makes this throw.
            var serializer = new XmlSerializer(toSerialize?.GetType(), extraTypes);
            // The writer reports UTF-8, so the XML declaration says utf-8 rather than the utf-16
            // of a plain StringWriter.
            using (var sww = new StringWriterWithEncoding(Encoding.UTF8))
            {
                serializer.Serialize(sww, toSerialize);
                return sww.ToString();
            }
        }

        /// <summary>
        /// Derializes an object.
        /// Call it by Deserialize{Type}(string);
        /// </summary>
        /// <typeparam name="T">Class type of which the Deserialization has to be done.</typeparam>
        /// <param name="xml">XML string which has to be deserialized.</param>
        /// <param name="extraTypes">Names of the types to be added to the serialized file.</param>
        /// <returns>Object of Class type initially provided.</returns>
        public static T Deserialize<T>(string xml, params Type[] extraTypes)
        {
            return (T)Deserialize(typeof(T), xml, extraTypes);
        }

        /// <summary>
        /// The same extraTypes used for serializing must be passed here, or the derived elements
        /// cannot be read back.
        /// </summary>
        static object Deserialize(Type type, string xml, params Type[] extraTypes)
        {
            var serializer = new XmlSerializer(type, extraTypes);

            using (var stringReader = new StringReader(xml))
            {
                var t = serializer.Deserialize(stringReader);
                return t;
            }
        }
        /// <summary>
        /// A StringWriter whose Encoding property returns the encoding given to it; only the header
        /// text changes, not how the string is stored.
        /// </summary>
        public sealed class StringWriterWithEncoding : StringWriter
        {
            private readonly Encoding encoding;

            public StringWriterWithEncoding(Encoding encoding)
            {
                this.encoding = encoding;
            }

            public override Encoding Encoding
            {
                get
                {
                    return encoding;
                }
            }
        }
    }    
}
