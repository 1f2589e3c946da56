/*
 * Reflection helpers for type checks. IsNullable treats every reference type and every Nullable<T>
 * as nullable. IsAssignableToType also accepts an open generic definition such as IList<>. It then
 * searches the type's interfaces, the type itself and, recursively, its base classes for a
 * constructed form of that definition. So List<int> matches IList<>, and a class deriving from
 * List<int> matches List<>.
 */
using System;

namespace GalreBex
{
    public static class TypeExtensions
    {
        public static bool IsNullable(this Type type)
        {
            if (!type.IsValueType)
            {
                // All reference types are nullable
                return true;
            }
            else if (Nullable.GetUnderlyingType(type) != null)
            {
                // Underlying type being not null implies a type declared as Nullable<T>
                return true;
            }
            else
            {
                // Non-nullable value type
                return false;
            }
        }

        private static bool IsAssignableToGenericType(this Type givenType, Type genericType)
        {
            var interfaceTypes = givenType.GetInterfaces();

            foreach (var it in interfaceTypes)
            {
                if (it.IsGenericType && it.GetGenericTypeDefinition() == genericType)
                    return true;
            }

            if (givenType.IsGenericType && givenType.GetGenericTypeDefinition() == genericType)
                return true;

            Type baseType = givenType.BaseType;
            if (baseType == null) return false;

            return IsAssignableToGenericType(baseType, genericType);
        }

        public static bool IsAssignableToType(this Type givenType, Type toType)
        {
            if (toType.IsGenericTypeDefinition)
            {
                // Recursively go through base types to find a matching one
                return IsAssignableToGenericType(givenType, toType);
            }
            else
            {
                // For a closed or non-generic target, the standard assignability check applies;
                // for example, string to object is true.
                return toType.IsAssignableFrom(givenType);
            }

        }
    }
}
