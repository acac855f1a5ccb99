/*
 * Maps configuration rows between the IConfig interface and a plain model with key, name, value
 * name and string value. Data2Model builds a new model from an IConfig, and Model2Data writes a
 * model's fields back onto an existing IConfig. Both methods ignore the state of the instance they
 * are called on, so any ConfigModel, even an empty one, can serve as the converter.
 */
using VELTATIA.TRS.Common.Configuration.Interface;

namespace VELTATIA.TRS.API.Core.Models
{
    public class ConfigModel
    {
        public long ConfigKey { get; set; }

        public string ConfigName { get; set; }

        public string ValueName { get; set; }

        public string StringValue { get; set; }

        /// <summary>
        /// The setting's text, as the MEF setting reader reads it.
        /// </summary>
        public string Value => StringValue;

        /// <summary>
        /// data must not be null; this method has no null check.
        /// </summary>
        public ConfigModel Data2Model(Common.Configuration.Interface.IConfig data)
        {
            return new ConfigModel()
            {
                ConfigKey = data.ID,
                ConfigName = data.Name,
                ValueName = data.ValueName,
                StringValue = data.StringValue
            };
        }

        /// <summary>
        /// Returns null when data is null rather than creating a new IConfig; otherwise it
        /// overwrites all four fields, ID included, and returns the same object.
        /// </summary>
        public IConfig Model2Data(ConfigModel model, IConfig data)
        {
            if (data == null)
            {
                return null;
            }
            else
            {
                data.ID = model.ConfigKey;
                data.Name = model.ConfigName;
                data.ValueName = model.ValueName;
                data.StringValue = model.StringValue;

                return data;
            }
        }
    }
}
