/*
 * Converts objects of type T to and from XML and JSON strings through in-memory streams. The XML
 * pair uses XmlSerializer and the JSON pair uses DataContractJsonSerializer, so a value should be
 * read back with the pair that wrote it. T must be usable by XmlSerializer for the first pair and
 * must be a data contract for the second.
 */
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace BRARORIA.KM.Core.Common
{
    public sealed class Serializer<T>
    {
        public static string SerializeToXml(T instance)
        {
            string resultXml = string.Empty;
            // The instance's runtime type is used, so a null instance throws here and a subclass
            // of T is written with its own members.
            XmlSerializer xsSubmit = new XmlSerializer(instance.GetType());
            MemoryStream ms = new MemoryStream();
            xsSubmit.Serialize(ms, instance);
            byte[] bytes = ms.ToArray();
            // The serializer writes UTF-8, so decode as UTF-8 to keep non-ASCII text.
            resultXml = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            ms.Close();
            return resultXml;
        }

        public static T DeserializeFromXml(string xmlString)
        {
            T t = default(T);

            // Reads using typeof(T), while the writer above uses the instance's runtime type.
            XmlSerializer xsrs = new XmlSerializer(typeof(T));
            // Encoded as UTF-8 so non-ASCII characters survive parsing.
            var buffer = System.Text.Encoding.UTF8.GetBytes(xmlString);
            MemoryStream ms = new MemoryStream(buffer);
            t = (T)xsrs.Deserialize(ms);
            ms.Close();
            return t;
        }

        /// <summary>
        /// 将DataContract对象转换为JSON字符传
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static string DataContractToJson(T v)
        {
            MemoryStream ms = new MemoryStream();
            DataContractJsonSerializer dcds = new DataContractJsonSerializer(typeof(T));
            dcds.WriteObject(ms, v);
            // Rewinds after writing so the reader starts at the first byte rather than at the end
            // of the stream.
            ms.Position = 0;
            using (StreamReader reader = new StreamReader(ms))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 将JSON对象转换为DataContract对象
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T JsonToDataContract(string value)
        {
            T t = default(T);

            DataContractJsonSerializer dcrs = new DataContractJsonSerializer(typeof(T));
            var buffer = System.Text.Encoding.Unicode.GetBytes(value);
            MemoryStream ms = new MemoryStream(buffer);
            t = (T)dcrs.ReadObject(ms);
            ms.Close();
            return t;
        }
    }
}
