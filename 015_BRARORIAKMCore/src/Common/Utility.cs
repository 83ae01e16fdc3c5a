using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Permissions;
using System.Runtime.Serialization.Json;
using System.Globalization;

namespace BRARORIA.KM.Core.Common
{
    /// <summary>
    /// Static helpers for JSON conversion, default-value checks, number checks and trimming
    /// timestamps to whole seconds.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// 将DataContract对象转换为JSON字符传
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="v"></param>
        /// <returns></returns>
        public static string DataContractToJson<T>(T v)
        {
            MemoryStream ms = new MemoryStream();
            DataContractJsonSerializer dcds = new DataContractJsonSerializer(typeof(T));
            dcds.WriteObject(ms, v);
            // Rewind after writing, otherwise the reader starts at the end and returns an empty
            // string.
            ms.Position = 0;
            using (StreamReader reader = new StreamReader(ms))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 将JSON对象转换为DataContract对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T JsonToDataContract<T>(string value)
        {
            T t = default(T);

            DataContractJsonSerializer dcrs = new DataContractJsonSerializer(typeof(T));
            // Input is encoded as UTF-8, so characters outside the ASCII range are kept intact
            // for parsing.
            var buffer = System.Text.Encoding.UTF8.GetBytes(value);
            MemoryStream ms = new MemoryStream(buffer);
            t = (T)dcrs.ReadObject(ms);
            ms.Close();
            return t;
        }


        /// <summary>
        /// Determines wether an object is null, or the default value of its type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNull<T>(T value)
        {
            // True for null, for the type's default (0, false, Guid.Empty) and for an empty
            // string.
            if (value == null || value.Equals(default(T)) || (typeof(T) == typeof(string) && value.Equals(string.Empty)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether an object can be converted to a <see cref="Decimal"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNumeric(object value)
        {
            double result;
            // Parses with invariant culture and any number style, so "1,000" and " 3.5 " both
            // count as numeric; a null value throws.
            return double.TryParse(value.ToString(), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out result);
        }

        /// <summary>
        /// 将Datetime等于为EF版本的Datetime
        /// EF版本的Datetime没有毫秒值,这两个属性的值相互赋值时，会报错
        /// </summary>
        /// <param name="datetime"></param>
        /// <returns></returns>
        public static DateTime ToEFDateTime(this DateTime datetime)
        {
           // Drops everything below one second and keeps the kind Unspecified, e.g. 10:15:30.789
           // becomes 10:15:30.000.
           return new DateTime(datetime.Year, datetime.Month, datetime.Day, datetime.Hour, datetime.Minute, datetime.Second);
        }

        /// <summary>
        /// Nullable overload: no value stays null, otherwise trimmed the same way.
        /// </summary>
        public static DateTime? ToEFDateTime(this DateTime? datetime)
        {
            if (!datetime.HasValue)
                return null;
            return new DateTime(datetime.Value.Year, datetime.Value.Month, datetime.Value.Day, datetime.Value.Hour, datetime.Value.Minute, datetime.Value.Second);
        }

    }
}
