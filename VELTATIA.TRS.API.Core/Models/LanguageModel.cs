/*
 * A key/value pair for a language entry; Data2Model ignores the instance it is called on and
 * returns a new pair built from its arguments.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class LanguageModel
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public LanguageModel Data2Model(string configKey,string configValue)
        {
            return new LanguageModel()
            {
                Key = configKey,
                Value = configValue
            };
        }
    }
}
