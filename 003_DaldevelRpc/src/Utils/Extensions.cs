/*
 * Small reflection and array helpers. The helpers cover default values for runtime types, method
 * parameter types, and concatenating or slicing arrays into new arrays.
 */
using System;
using System.Reflection;
using System.Linq;

namespace Daldevel.Rpc.Utils
{
    static class Extensions
    {
        public static object GetDefault(this Type type)
        {
            // Validate parameters.
            if (type == typeof(void) || !type.GetTypeInfo().IsValueType)
            {
                // not a value type
                return null;
            }
            // Void and reference types give null, and value types give their zeroed instance, for
            // example typeof(int) gives 0.
            return Activator.CreateInstance(type);
        }

        public static Type[] GetParameterTypes(this MethodInfo methodInfo)
        {
            return methodInfo.GetParameters().Select(p => p.ParameterType).ToArray();
        }

        public static T[] Join<T>(this T[] array, T[] other)
        {
            // Always allocates a new array, for example [1, 2] joined with [3] gives [1, 2, 3];
            // neither input is changed.
            T[] result = new T[array.Length + other.Length];
            Array.Copy(array, result, array.Length);
            Array.Copy(other, 0, result, array.Length, other.Length);
            return result;
        }

        public static T[] Join<T>(this T value, T[] other) => new T[] { value }.Join(other);
        public static T[] Join<T>(this T[] value, T other)  => value.Join(new T[] { other });
        /// <summary>
        /// The single-value overloads wrap their values in arrays and then concatenate.
        /// </summary>
        public static T[] Join<T>(this T value, T other) => new T[] { value, other };

        public static T[] SubArray<T>(this T[] array, int start, int length)
        {
            T[] subArray = new T[length];
            // Array.Copy throws when start + length runs past the end of the source.
            Array.Copy(array, start, subArray, 0, length);
            return subArray;
        }

        /// <summary>
        /// Takes everything from start onward; for example, [a, b, c, d] with start 1 gives [b, c,
        /// d].
        /// </summary>
        public static T[] SubArray<T>(this T[] array, int start) => array.SubArray(start, array.Length - start);
    }
}
