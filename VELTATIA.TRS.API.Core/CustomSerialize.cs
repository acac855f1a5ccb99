/*
 * Formats DateTime values as YAML scalars in the form yyyy-MM-dd HH:mm:ss when YamlDotNet
 * serializes. Reading a DateTime back through this converter is not supported and throws.
 */
using System;
using YamlDotNet.Core.Events;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace VELTATIA.TRS.API.Core
{
    public class CustomSerialize : IYamlTypeConverter
    {
        public bool Accepts(Type type)
        {
            return type == typeof(DateTime);
        }

        public object ReadYaml(IParser parser, Type type)
        {
            throw new NotSupportedException();
        }

        public void WriteYaml(IEmitter emitter, object value, Type type)
        {
            if (type == typeof(DateTime))
            {
                // Fractional seconds and any offset or Kind are dropped from the written text.
                var dateTime = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
                emitter.Emit(new Scalar(null, dateTime));
            }
        }
    }
}
