/*
 * Wraps Json.NET to read and write text JSON and binary BSON as strings, byte arrays and files,
 * and offers the same operations as extension methods. Each call creates its own serializer with
 * default settings. Only the flag and lock used by DeserializeFile are shared between calls. Null
 * and empty values round-trip through byte arrays: serializing null gives an empty array, and
 * deserializing a null or empty array gives default(T).
 */
using System;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Serialization;

namespace CodeSmith.Engine.Utility
{
    public static class JsonSerializer
    {
        private static readonly object _deserializerLock = new object();

        private static bool _firstDeserialize = true;

        public static string Serialize(object instance)
        {
            // Uses default settings, so the output is not indented, unlike the file overload
            // below, which writes indented JSON.
            return JsonConvert.SerializeObject(instance);
        }

        public static void Serialize(string path, object instance)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                using (JsonTextWriter jsonWriter = new JsonTextWriter(writer))
                {
                    jsonWriter.Formatting = Formatting.Indented;

                    Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
                    serializer.Serialize(jsonWriter, instance);
                }
            }
        }

        public static byte[] BinarySerialize(object instance)
        {
            // An empty array stands for null so that BinaryDeserialize can turn it back into
            // default(T).
            if (instance == null)
                return new byte[0];

            byte[] buffer;

            using (MemoryStream stream = new MemoryStream())
            {
                using (BsonWriter writer = new BsonWriter(stream))
                {
                    Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
                    serializer.Serialize(writer, instance);

                    stream.Flush();
                    // The bytes are copied inside the writer's using block, after Serialize has
                    // written the whole document to the stream.
                    buffer = stream.ToArray();
                }
            }

            return buffer;
        }

        public static void BinarySerialize(string path, object instance)
        {
            // FileMode.Create overwrites any existing file.
            using (var stream = new FileStream(path, FileMode.Create))
            {
                using (BsonWriter writer = new BsonWriter(stream))
                {
                    Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
                    serializer.Serialize(writer, instance);
                }
            }
        }

        public static T BinaryDeserialize<T>(byte[] buffer)
        {
            if (buffer == null || buffer.Length == 0)
                return default(T);

            T instance;

            using (var stream = new MemoryStream(buffer))
            {
                using (BsonReader reader = new BsonReader(stream))
                {
                    Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
                    // A BSON root is read as an object unless the reader is told otherwise, so the
                    // flag is set when T resolves to an array or collection contract; this lets a
                    // serialized list be read back as a list.
                    reader.ReadRootValueAsArray = serializer.ContractResolver.ResolveContract(typeof(T)) is JsonArrayContract;
                    instance = serializer.Deserialize<T>(reader);
                }
            }

            return instance;
        }

        public static T BinaryDeserialize<T>(string path)
        {
            T instance;

            // FileShare.Read lets other readers open the file at the same time.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (BsonReader reader = new BsonReader(stream))
                {
                    Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
                    reader.ReadRootValueAsArray = serializer.ContractResolver.ResolveContract(typeof(T)) is JsonArrayContract;
                    instance = serializer.Deserialize<T>(reader);
                }
            }

            return instance;
        }

        public static T Deserialize<T>(string data)
        {
            return JsonConvert.DeserializeObject<T>(data);
        }

        public static object Deserialize(string data, Type type)
        {
            return JsonConvert.DeserializeObject(data, type);
        }

        public static T DeserializeFile<T>(string path)
        {
            T instance;

            // While the flag is true, calls read inside the lock one at a time. Once a read
            // finishes, the flag is cleared and later calls read without locking. If that read
            // throws, the flag stays true and the next call takes the lock again.
            if (_firstDeserialize)
            {
                lock (_deserializerLock)
                {
                    // The true argument makes the reader detect the encoding from a byte-order
                    // mark.
                    using (var reader = new StreamReader(path, true))
                    {
                        using (JsonTextReader jsonReader = new JsonTextReader(reader))
                        {
                            Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
                            instance = serializer.Deserialize<T>(jsonReader);
                        }
                    }

                    _firstDeserialize = false;
                }
            }
            else
            {
                using (var reader = new StreamReader(path, true))
                {
                    using (JsonTextReader jsonReader = new JsonTextReader(reader))
                    {
                        Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
                        instance = serializer.Deserialize<T>(jsonReader);
                    }
                }
            }

            return instance;
        }

        public static byte[] ToBson(this object instance)
        {
            return BinarySerialize(instance);
        }

        public static void ToBson(this object instance, string path)
        {
            BinarySerialize(path, instance);
        }

        public static string ToJson(this object instance)
        {
            return Serialize(instance);
        }

        public static void ToJson(this object instance, string path)
        {
            Serialize(path, instance);
        }

        public static T FromBson<T>(this byte[] buffer)
        {
            return BinaryDeserialize<T>(buffer);
        }

        public static T FromJson<T>(this string data)
        {
            return  Deserialize<T>(data);
        }

        public static object FromJson(this string data, Type type)
        {
            // Does the same as Deserialize(string, Type).
            return JsonConvert.DeserializeObject(data, type);
        }
    }
}
