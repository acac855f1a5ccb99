using System;

namespace VELTATIA.TRS.API.Core.Services
{
    /// <summary>
    /// Names the base of an assembly's string resources (".resources" and the culture's
    /// satellite resources) that the resource service loads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class CustomResourceAttribute : Attribute
    {
        public CustomResourceAttribute(string customResource)
        {
            CustomResource = customResource;
        }

        public string CustomResource { get; }
    }
}
