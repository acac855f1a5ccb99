/*
 * Declares a service that loads resources for a language into a Hashtable and returns strings by
 * id, optionally with params arguments.
 */
using System.Collections;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IResourceService : IService
    {
        Hashtable Resources { get; }
        string UILanguageProperty { get; }

        string GetString(string name);
        string GetString(string resourceID, params object[] args);
        /// <summary>
        /// This overload reads from a Hashtable the caller passes in, not from the Resources
        /// property.
        /// </summary>
        string GetString(Hashtable resource, string resourceID, params object[] args);
        bool HasResource(string resourceID);

        void Load(string language);
    }
}
