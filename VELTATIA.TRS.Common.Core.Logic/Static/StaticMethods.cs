using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace VELTATIA.TRS.Common.Core.Logic.Static
{
    /// <summary>
    /// Caches XmlSerializer instances. A serializer built with an XmlRootAttribute creates a new
    /// dynamic assembly each time, and that assembly is never unloaded.
    /// </summary>
    public static class StaticMethods
    {
        public static object _lock = new object();
        public static Dictionary<string, XmlSerializer> _serializers = new Dictionary<string, XmlSerializer>();

        /// <summary>
        /// we need to keep the count of serializer in each use we got the serializer if it is not exist we create it 
        /// otherwise we return the same serializer from cach
        /// </summary>
        public static XmlSerializer GetSerializer<T>(string rootName, XNamespace xs)
        {
            // Dictionary is not safe for concurrent writes, so lookup and insert share one lock.
            lock (_lock)
            {

                // Example: T = Foo.Bar, rootName "Doc", xs null gives the key "Foo.Bar|Doc|".
                string key = string.Format("{0}|{1}|{2}", typeof(T), rootName, xs);

                XmlSerializer xmlSerializer;

                if (!_serializers.TryGetValue(key, out xmlSerializer))
                {
                    // In both branches a null namespace becomes an empty default namespace.
                    if (!string.IsNullOrWhiteSpace(rootName) && xs == null)
                    {
                        xmlSerializer = new XmlSerializer(typeof(T), null, null, new XmlRootAttribute(rootName), string.Empty);

                    }
                    else
                    {
                        xmlSerializer = new XmlSerializer(typeof(T), null, null, new XmlRootAttribute(rootName), xs == null ? string.Empty : xs.ToString());
                    }

                    _serializers.Add(key, xmlSerializer);
                }

                return xmlSerializer;
            }
        }
    }
}
