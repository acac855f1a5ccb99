/*
 * Exposes a resource Hashtable with string lookups, one taking params format arguments, plus an
 * existence check and a clear call.
 */
using System.Collections;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IPluginResourceService
    {
        Hashtable Resources { get; }

        string GetString(string name);

        string GetString(string resourceID, bool isPdfValidation, params object[] args);

        bool HasResource(string resourceID);

        void ClearResource();
    }
}
