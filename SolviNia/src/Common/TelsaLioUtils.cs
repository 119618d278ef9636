using System;
using System.ComponentModel;

namespace SolviNia.Common
{
    public static class TelsaLioUtils
    {
        /// <summary>
        /// Returns the Description text of an enum value, or its name when it has none.
        /// </summary>
        public static string GetDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
