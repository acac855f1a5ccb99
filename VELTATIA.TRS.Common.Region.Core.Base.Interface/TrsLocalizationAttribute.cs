using System;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    /// <summary>
    /// Names the resource key under which the display name of an enum member is localized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class TrsLocalizationAttribute : Attribute
    {
        public TrsLocalizationAttribute(string nameKey)
        {
            NameKey = nameKey;
        }

        public string NameKey { get; private set; }
    }
}
