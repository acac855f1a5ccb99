/*
 * Holds one named string value for a language code, keyed by a numeric definition key.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class EctdStringdefinition
    {
        public long StringDefinitionKey { get; set; }
        public string StringDefinitionName { get; set; }
        public string StringDefinitionValue { get; set; }
        public string LanguageCode { get; set; }
    }
}
