/*
 * Shared string constants for comparisons and lookups: EU agency values, key names such as
 * sections and region-locales, Japanese version labels and two-letter region codes.
 */
using System;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public class Constants
    {
         public const string  EU_EMEA_VALUE = "EMEA";
         public const string EU_EMA_VALUE = "EMA";
         public const string EU_EMEA_COUNTRY_PATH = "eu-emea-country";

        public const string SECTIONS = "sections";
        /// <summary>
        /// The JP version labels are separate strings, so a match against 1.0a does not also match
        /// 1.0 or 1.0ab.
        /// </summary>
        public const string   JP10 = "1.0";
        public const string JP10A = "1.0a";
        public const string JP10B = "1.0b";
        public const string JP10AB = "1.0ab";
             public const string AU = "AU";
        public const string US = "US";
        public const string EU = "EU";
        public const string CH = "CH";
        public const string GC = "GC";
        public const string CA = "CA";
        public const string JP = "JP";
        public const string ZA = "ZA";
        public const string REGION_LOCALES = "region-locales";
    }

   
}
