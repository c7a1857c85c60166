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

        /// <summary>
        /// Combo box index of a stored enum value (the combo lists the names in Enum.GetValues order);
        /// -1, nothing selected, for a value the enum lacks.
        /// </summary>
        public static int IndexOfValue(Type enumType, int value)
        {
            return Array.IndexOf(Enum.GetValues(enumType), Enum.ToObject(enumType, value));
        }

        /// <summary>
        /// Enum value at a combo box index; fallback when the index selects nothing.
        /// </summary>
        public static int ValueAtIndex(Type enumType, int index, int fallback)
        {
            Array values = Enum.GetValues(enumType);
            return index >= 0 && index < values.Length ? Convert.ToInt32(values.GetValue(index)) : fallback;
        }
    }
}
