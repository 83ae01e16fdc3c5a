/*
 * Checks arguments and throws ArgumentNullException when a value is missing. The single-value
 * overload also treats a value type's default and an empty string as missing. The array overload
 * rejects null or empty arrays.
 */
namespace BRARORIA.KM.Core.Common
{
    /// <summary>
    /// 输入参数助手类
    /// </summary>
    public class ArgumentHelper
    {
        /// <summary>
        /// 检查传入的参数是否为空
        /// </summary>
        /// <typeparam name="T">参数类型</typeparam>
        /// <param name="value">参数值</param>
        /// <param name="paramName">参数名</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static void AssertNotNull<T>(T value, string paramName)
        {
            // The null test catches null references and empty Nullable values. The
            // Equals(default(T)) test also rejects default value types, so 0, false and Guid.Empty
            // all throw.
            if (value == null || value.Equals(default(T)))
            {
                throw new System.ArgumentNullException(paramName);
            }
            // Runs only for a string argument and rejects "" as well as null. A string made only
            // of whitespace still passes.
            if ((typeof(T) == typeof(string)) &&  (value.Equals(string.Empty)) )
            {
                throw new System.ArgumentNullException(paramName);
            }
        }

        /// <summary>
        /// 检查传入的参数是否为空
        /// </summary>
        /// <typeparam name="T">参数类型</typeparam>
        /// <param name="values">参数值</param>
        /// <param name="paramName">参数名</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static void AssertNotNull<T>(T[] values, string paramName)
        {
            // Only the array itself is checked: an array of length 1 whose element is null still
            // passes.
            if (values == null
                || values.Length == 0)
            {
                throw new System.ArgumentNullException(paramName);
            }
        }
    }
}
