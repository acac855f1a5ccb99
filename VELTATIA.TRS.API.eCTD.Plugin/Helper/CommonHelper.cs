/*
 * Holds shared helpers: a fresh palette of hex color strings, a reflection-based reader that turns
 * a named string, int or long property into text, and a submission status enum with fixed numeric
 * values.
 */
using System;
using System.Reflection;
using System.Text.Json;

namespace VELTATIA.TRS.API.eCTD.Plugin.Helper
{
    public class CommonHelper
    {
        /// <summary>
        /// Each read builds a new array of 49 "#RRGGBB" strings, so a caller that changes or
        /// reorders its copy affects no one else.
        /// </summary>
        public static string[] DefaultColors => new[]
                {
                "#009CCC",
                "#F58B1F",
                "#FBD144",
                "#F58B1F",
                "#C0B6E9",
                "#FCFEA8",
                "#E4F3F3",
                "#F9CCE8",
                "#E60017",
                "#DB552C",
                "#8DC54B",
                "#F77268",
                "#07B1BC",
                "#8B324D",
                "#204863",
                "#A7B9D7",
                "#A57037",
                "#4CDA7F",
                "#CCFF00",
                "#B062BA",
                "#0091E4",
                "#022C49",
                "#FFFF66",
                "#DD8924",
                "#D7EA04",
                "#ACBF60",
                "#00AB66",
                "#5F9EA0",
                "#ED9121",
                "#00CCCC",
                "#367588",
                "#8FFDD5",
                "#808080",
                "#FFBC00",
                "#AC2AAC",
                "#0D7D0D",
                "#0D7D0D",
                "#66CD00",
                "#015A6F",
                "#B5D7C4",
                "#DC3271",
                "#54E9AD",
                "#8E65D5",
                "#155305",
                "#E84A5D",
                "#143E7B",
                "#CEF109",
                "#406A91",
                "#F7F9F9",
        };  
        /// <summary>
        /// Looks the property up on the compile-time type T, not on obj's runtime type, then binds
        /// its getter as a typed open delegate and calls it on obj. A missing property, or any
        /// property type other than string, int or long, yields an empty string. A string property
        /// that holds null returns null. Numbers go through ToString, so 42L becomes "42".
        /// </summary>
        public static string PropertyStringValueGetter<T>(string propertyName, T obj)
        {
            var propertyInfo = typeof(T).GetProperty(propertyName);
            if (propertyInfo is not null)
            {
                if (propertyInfo.PropertyType == typeof(string))
                {
                    return ((Func<T, string>)Delegate.CreateDelegate(typeof(Func<T, string>), propertyInfo.GetGetMethod()))(obj);
                }
                else if (propertyInfo.PropertyType == typeof(int))
                {
                    return ((Func<T, int>)Delegate.CreateDelegate(typeof(Func<T, int>), propertyInfo.GetGetMethod()))(obj).ToString();
                }
                else if (propertyInfo.PropertyType == typeof(long))
                {
                    return ((Func<T, long>)Delegate.CreateDelegate(typeof(Func<T, long>), propertyInfo.GetGetMethod()))(obj).ToString();
                }
            }

            return string.Empty;
        }
        
        /// <summary>
        /// The values are explicit, so only the ints 102, 106 and 107 cast to named members.
        /// </summary>
        public enum SubmissionStatus
        {
            Finalized = 102,
            ReadOnly = 106,
            Submitted = 107
        }
    }
}
