/*
 * Copies a component onto another GameObject by reflection: it reuses or adds a component of the
 * original's runtime type, then copies public instance fields and writable public properties,
 * skipping any member named in ignore.
 */
using UnityEngine;
using System;

namespace ComponentExtensions
{
    public static class ComponentExtensions
    {
        public static T Copy<T>(this T original, GameObject destination, string[] ignore = null) where T : Component
        {
            // A null ignore list becomes empty so the Array.IndexOf lookups below still work.
            ignore = ignore == null ? new string[0] : ignore;

            var type = original.GetType();
            // GetType gives the runtime type, so a derived component is matched or added even when
            // T is a base type.
            var dest = destination.GetComponent(type) as T;
            if (!dest)
                dest = destination.AddComponent(type) as T;

            var fields = type.GetFields();
            foreach (var field in fields)
            {
                if (field.IsStatic || Array.IndexOf(ignore, field.Name) >= 0) continue;
                field.SetValue(dest, field.GetValue(original));
            }
            var props = type.GetProperties();
            foreach (var prop in props)
            {
                if (!prop.CanWrite || Array.IndexOf(ignore, prop.Name) >= 0) continue;
                prop.SetValue(dest, prop.GetValue(original, null), null);
            }
            return dest;
        }
    }
}
