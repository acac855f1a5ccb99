using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Gives the dictionary of a named registry; the registry comes from the registry factory, so
    /// it is the one cached for this name and thread.
    /// </summary>
    public class DictionaryFactory
    {
        [Dependency]
        public System.Func<RegistryFactory> GetRegistryFactory { get; set; }

        public Dictionary CreateDictionary(string name)
        {
            return new Dictionary(GetRegistryFactory().CreateRegistry(name));
        }
    }
}
