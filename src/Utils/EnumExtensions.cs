using System;
using System.ComponentModel;
using System.Reflection;

namespace HolodeckClient.Utils
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The member's [Description] text, or its name when it has none.
        /// </summary>
        public static string GetDescriptionOrName(this Enum value)
        {
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name);
            DescriptionAttribute attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? name;
        }
    }
}
