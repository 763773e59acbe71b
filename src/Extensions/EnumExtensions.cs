using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace LORVELOR.Guru.Framework.Base.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Get custom attribute of an item.
        /// </summary>
        /// <param name="enumValue">the object value</param>
        /// <returns>TAttribute</returns>
        public static TAttribute GetAttribute<TAttribute>(this Enum enumValue)
            where TAttribute : Attribute
        {
            // Looks up the member by its ToString name, so a value that matches no single member
            // (combined flags or an undefined number) throws from First.
            return enumValue.GetType()
                .GetMember(enumValue.ToString())
                .First()
                .GetCustomAttribute<TAttribute>();
        }

        /// <summary>
        /// Get description of an item.
        /// </summary>
        /// <param name="enumValue">the object value</param>
        /// <returns>Description</returns>
        public static string GetDescription(this Enum enumValue)
        {
            DisplayAttribute displayAttribute = enumValue.GetAttribute<DisplayAttribute>();
            // Throws NullReferenceException when the member has no DisplayAttribute; returns null
            // when Description is unset.
            return displayAttribute.Description;
        }
    }
}
