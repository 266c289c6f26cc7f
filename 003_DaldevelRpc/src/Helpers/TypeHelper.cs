/*
 * Creates an instance of a type through its public parameterless constructor, using reflection.
 * When the type has no such constructor, it returns false and a default result instead of
 * throwing.
 */
using System;
using System.Reflection;

namespace Daldevel.Rpc.Helpers
{
    static class TypeHelper
    {
        public static bool TryCreateInstance<T>(out T result)
        {
            result = default;

            var constructor = GetDefaultConstructor<T>();
            if (constructor == default)
            {
                return false;
            }

            result = (T)constructor.Invoke(Array.Empty<object>());
            return true;
        }

        static ConstructorInfo GetDefaultConstructor<T>()
        {
            var type = typeof(T);
            return type.GetConstructor(Type.EmptyTypes);
        }
    }
}
