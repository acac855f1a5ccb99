using System;
using System.ComponentModel;
using System.Linq;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.Commands
{
    /// <summary>
    /// The text of an enum value: its description, else its name.
    /// </summary>
    public static class StringEnum
    {
        public static string GetStringValue(Enum value)
        {
            var attribute = value.GetType().GetField(value.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            return attribute != null ? attribute.Description : value.ToString();
        }
    }
}
