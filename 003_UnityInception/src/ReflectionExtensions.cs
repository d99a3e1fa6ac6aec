/*
 * Attribute lookups on members. All of them pass inherit false, so attributes declared only on a
 * base member are not found.
 */
using System;
using System.Linq;
using System.Reflection;

namespace UnityInception
{
    static class ReflectionExtensions
    {
        public static T GetAttribute<T>(this MemberInfo m) where T : Attribute
        {
            // First throws when the attribute is absent; GetAttributeOrNull returns null instead.
            return m.GetCustomAttributes(typeof(T), false).OfType<T>().First();
        }

        public static Boolean HasAttribute<T>(this MemberInfo m) where T : Attribute
        {
            return m.GetCustomAttributes(typeof(T), false).Any();
        }

        public static T GetAttributeOrNull<T>(this MemberInfo m) where T : Attribute
        {
            return m.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
        }

        
    }
}
