/*
 * Wraps the engine's JSON serializer with text JSON through JsonConvert and binary BSON through
 * BsonWriter and BsonReader. Each direction can target a string, a byte array or a file. File
 * writes run inside RetryUtil.Retry. DeserializeFile reads under a shared lock until one call
 * succeeds, then reads without it. The To and From extension methods only forward to the static
 * methods.
 */
using System;
using System.IO;
using System.Text;
using CodeSmith.Core.Extensions;
using CodeSmith.Engine.Json;
using CodeSmith.Engine.Json.Bson;

namespace CodeSmith.Engine.Utility;

public static class JsonSerializer
{
    public static string Serialize(object instance)
    {
        return global::CodeSmith.Engine.Json.JsonConvert.SerializeObject(instance);
    }

    public static void Serialize(string path, object instance)
    {
        RetryUtil.Retry(() =>
            {
                // StreamWriter(path) overwrites any existing file.
                using (var sw = new StreamWriter(path))
                using (var writer = new JsonTextWriter(sw))
                {
                    // Files get indented output.
                    writer.Formatting = Formatting.Indented;
                    var ser = new global::CodeSmith.Engine.Json.JsonSerializer();
                    ser.Serialize(writer, instance);
                }
            }, 2, 100);
    }

    public static byte[] BinarySerialize(object instance)
    {
        // A null instance yields an empty array, which BinaryDeserialize maps back to default(T).
        if (instance == null)
            return new byte[0];

        byte[] buffer;
        using (var ms = new MemoryStream())
        using (var writer = new BsonWriter(ms))
        {
            var ser = new global::CodeSmith.Engine.Json.JsonSerializer();
            ser.Serialize(writer, instance);
            ms.Flush();
            buffer = ms.ToArray();
        }

        return buffer;
    }

    public static void BinarySerialize(string path, object instance)
    {
        RetryUtil.Retry(() =>
            {
                // FileMode.Create creates the file or truncates an existing one.
                using (var fs = new FileStream(path, FileMode.Create))
                using (var writer = new BsonWriter(fs))
                {
                    var ser = new global::CodeSmith.Engine.Json.JsonSerializer();
                    ser.Serialize(writer, instance);
                }
            }, 2, 100);
    }

    public static T BinaryDeserialize<T>(byte[] buffer)
    {
        if (buffer == null || buffer.Length == 0)
            return default(T);

        using (var ms = new MemoryStream(buffer))
        using (var reader = new BsonReader(ms))
        {
            var ser = new global::CodeSmith.Engine.Json.JsonSerializer();
            return ser.Deserialize<T>(reader);
        }
    }

    public static T BinaryDeserialize<T>(string path)
    {
        // Unlike the byte overload, there is no empty-input shortcut here; FileMode.Open throws if
        // the file does not exist.
        using (var file = new FileStream(path, FileMode.Open))
        using (var reader = new BsonReader(file))
        {
            var ser = new global::CodeSmith.Engine.Json.JsonSerializer();
            return ser.Deserialize<T>(reader);
        }
    }

    public static T Deserialize<T>(string data)
    {
        return global::CodeSmith.Engine.Json.JsonConvert.DeserializeObject<T>(data);
    }

    public static object Deserialize(string data, Type type)
    {
        return global::CodeSmith.Engine.Json.JsonConvert.DeserializeObject(data, type);
    }

    /// <summary>
    /// _deserializeSync guards DeserializeFile while _useGlobalDeserializeSync is true; the flag
    /// starts true and is cleared after a locked read succeeds.
    /// </summary>
    private static readonly object _deserializeSync = new object();
    private static bool _useGlobalDeserializeSync = true;

    public static T DeserializeFile<T>(string path)
    {
        // A read that throws leaves the flag set, so the next call takes the lock again.
        if (_useGlobalDeserializeSync)
        {
            lock (_deserializeSync)
            {
                T result;
                // The true argument turns on byte-order-mark detection, so a file's BOM can
                // override UTF-8.
                using (var reader = new StreamReader(path, Encoding.UTF8, true))
                using (var jsonReader = new JsonTextReader(reader))
                {
                    var ser = new global::CodeSmith.Engine.Json.JsonSerializer();
                    result = ser.Deserialize<T>(jsonReader);
                }

                _useGlobalDeserializeSync = false;
                return result;
            }
        }

        using (var reader = new StreamReader(path, Encoding.UTF8, true))
        using (var jsonReader = new JsonTextReader(reader))
        {
            var ser = new global::CodeSmith.Engine.Json.JsonSerializer();
            return ser.Deserialize<T>(jsonReader);
        }
    }

    /// <summary>
    /// This and the other extension methods pass their arguments unchanged to the static methods
    /// above.
    /// </summary>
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
        return Deserialize<T>(data);
    }

    public static object FromJson(this string data, Type type)
    {
        return Deserialize(data, type);
    }
}
