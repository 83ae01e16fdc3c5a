using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Runtime.Serialization;
using CodeSmith.Core.IO;
using CodeSmith.Insight.Serialization;
using Newtonsoft.Json;

namespace CodeSmith.Insight.Model
{
    /// <summary>
    /// Both serializers are opt-in, so a derived record's members are written and read only when
    /// marked with DataMember or JsonProperty.
    /// </summary>
    [DataContract(Namespace = "http://schemas.product.example/api/v1", Name = "model"), JsonObject(MemberSerialization.OptIn)]
    public class ModelBase
    {
        /// <summary>
        /// These content types choose the format inside ModelSerialization, so reading and writing
        /// must pass the same value.
        /// </summary>
        private const string JsonContentType = "application/json";
        private const string XmlContentType = "text/xml";

        public string ToJson()
        {
            using (var writer = new StringEncodedWriter())
            {
                WriteJson(writer);

                // The text is taken before the using block disposes the writer.
                return writer.ToString();
            }
        }

        public string ToXml()
        {
            using (var writer = new StringEncodedWriter())
            {
                WriteXml(writer);

                return writer.ToString();
            }
        }

        public void WriteJson(TextWriter writer)
        {
            ModelSerialization.Current.Serialize(writer, this, JsonContentType, ModelFormatting.HumanReadable);
        }

        public void WriteXml(TextWriter writer)
        {
            ModelSerialization.Current.Serialize(writer, this, XmlContentType, ModelFormatting.HumanReadable);
        }

        /// <summary>
        /// reads json into a model
        /// </summary>
        /// <param name="reader">the json written to a text reader</param>
        /// <typeparam name="T">ModelBase type to read into.</typeparam>
        /// <returns>the deserialized model of type T or null</returns>
        public static T ReadJson<T>(TextReader reader) where T : ModelBase
        {
            var result = ModelSerialization.Current.Deserialize(reader, typeof(T), JsonContentType);
            // The "as" cast gives null instead of throwing when the deserializer returns null or
            // an object that is not a T.
            return result as T;
        }

        /// <summary>
        /// reads xml into a model
        /// </summary>
        /// <param name="reader">the xml written to a text reader</param>
        /// <typeparam name="T">ModelBase type to read into.</typeparam>
        /// <returns>the deserialized model of type T or null</returns>
        public static T ReadXml<T>(TextReader reader) where T : ModelBase
        {
            var result = ModelSerialization.Current.Deserialize(reader, typeof(T), XmlContentType);
            return result as T;
        }
    }
}
