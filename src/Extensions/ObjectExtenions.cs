/*
 * Deep-copies, converts and maps objects by round-tripping them through Newtonsoft JSON, copies
 * chosen property values between two instances of the same type, and flattens an object into an
 * ExpandoObject keyed by display names. The JSON helpers keep only what the serializer writes and
 * reads, so members it skips are not carried over. CopyProperties relies on GetSelectedProperties
 * to turn a lambda into property names. GetDynamicObject relies on GetDisplayName to pick each
 * key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;

namespace LORVELOR.Guru.Framework.Base.Extensions
{
    public static class ObjectExtenions
    {
        public static T Clone<T>(this T obj)
        {
            // Serializes with default settings, so an object graph with a reference loop makes the
            // serializer throw here; Mapper ignores loops instead.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
        }

        public static T2 Cast<T, T2>(this T obj)
        {
            // Any serialization or deserialization failure is swallowed, so the caller gets null
            // or the type's default (for example 0 for int) and cannot tell it apart from a real
            // result.
            try
            {
                return JsonConvert.DeserializeObject<T2>(JsonConvert.SerializeObject(obj));
            }
            catch
            {
                return default(T2);
            }
        }

        public static T1 Mapper<T, T1>(this T sourceObj)
        {
            // Loops are dropped during serialization, so a back-reference such as a child's Parent
            // property is left out of the JSON and comes back unset on the T1 result.
            return JsonConvert.DeserializeObject<T1>(JsonConvert.SerializeObject(sourceObj, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
        }

        public static bool IsNull<T>(this T obj) where T : class
        {
            return obj == null;
        }

        public static bool IsNotNull<T>(this T obj) where T : class
        {
            return obj != null;
        }

        public static void CopyProperties<T>(this T destination, T source, Expression<Func<T, Object>> properties)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Properties are looked up on the static type T, not on the runtime type of source or
            // destination.
            string[] selectedProperties = GetSelectedProperties(properties);
            Type type = typeof(T);
            foreach (String propertyName in selectedProperties)
            {
                PropertyInfo propInfo = type.GetProperty(propertyName);
                // A name that is not a public property of T is skipped silently rather than
                // raising an error.
                if (propInfo != null)
                {
                    Object value = propInfo.GetValue(source);
                    propInfo.SetValue(destination, value);
                }
            }
        }

        /// <summary>
        /// Accepts an anonymous-type projection such as x =&gt; new { x.Name, x.Age }, which yields
        /// ["Name", "Age"], or a single member access such as x =&gt; x.Name, which yields
        /// ["Name"]; any other body throws.
        /// </summary>
        private static String[] GetSelectedProperties<T>(Expression<Func<T, Object>> expression)
        {
            var expr = expression.Body as NewExpression;
            if (expr != null)
            {
                return expr.Members.Select(m => m.Name).ToArray();
            }

            var mb = expression.Body as MemberExpression;
            if (mb != null)
            {
                return new[] { mb.Member.Name };
            }

            throw new ArgumentException("The expression must be a list of selected properties.");
        }

        public static dynamic GetDynamicObject<T>(this T obj, Dictionary<string, string> keyValues)
        {

            IDictionary<string, object> objDyn = new ExpandoObject();

            Type myCustomObject = obj.GetType();
            PropertyInfo[] props = myCustomObject.GetProperties();

            // Decides by the runtime type's simple name; an ExpandoObject is used as the
            // dictionary itself, so the extra keys below are written into the caller's object.
            if (myCustomObject.Name != "ExpandoObject")
            {
                foreach (var propInfo in props)
                {

                    string name = GetDisplayName(propInfo);

                    if (propInfo.GetIndexParameters().Length == 0)
                    {
                        objDyn[name] = propInfo.GetValue(obj);
                    }
                    else
                    {
                        // Indexers cannot be read without arguments, so their key is kept with an
                        // empty string.
                        objDyn[name] = "";
                    }
                }
            }
            else
            {
                objDyn = (IDictionary<string, object>)obj;
            }

            // Entries from keyValues are applied last and overwrite any same-named key taken from
            // the properties.
            foreach (var item in keyValues)
            {
                objDyn[item.Key] = item.Value;
            }

            return objDyn;

        }

        public static object GetPropertyValue<T>(this T obj, string property)
        {
            // Matches the exact, case-sensitive name among the runtime type's public properties
            // and returns null when none matches.
            var propertyInfo = obj.GetType().GetProperties().FirstOrDefault(x => x.Name == property);
            if (propertyInfo is not null)
            {
                return propertyInfo.GetValue(obj);
            }

            return null;
        }


        /// <summary>
        /// DisplayNameAttribute takes priority over DisplayAttribute's name; with neither, the
        /// property name is kept.
        /// </summary>
        private static string GetDisplayName(MemberInfo propInfo)
        {
            var dna = propInfo.GetCustomAttributes(typeof(DisplayNameAttribute), true).Cast<DisplayNameAttribute>().Any() ? propInfo.GetCustomAttributes(typeof(DisplayNameAttribute), true).Cast<DisplayNameAttribute>().FirstOrDefault() : null;
            string name = propInfo.Name;

            if (dna is not null)
            {
                name = dna.DisplayName;
            }
            else
            {
                var displayAttribute = propInfo.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.DisplayAttribute), true).Cast<System.ComponentModel.DataAnnotations.DisplayAttribute>().Any() ?
                    propInfo.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.DisplayAttribute), true).Cast<System.ComponentModel.DataAnnotations.DisplayAttribute>().FirstOrDefault() : null;
                // A DisplayAttribute with no Name leaves the plain property name in place.
                if (displayAttribute?.Name is not null)
                {
                    name = displayAttribute.Name;
                }
            }

            return name;

        }
    }
}
