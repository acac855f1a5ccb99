/*
 * Declares an agent contract that extends IAgent with a single operation for caching a dossier.
 */
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;

namespace VELTATIA.TRS.Viewer.Agents.Caching.Interface
{
    /// <summary>
    /// Interface for Caching Agent
    /// </summary>
    public interface ICachingAgent : IAgent
    {
        /// <summary>
        /// isManuCache defaults to false, so callers may leave it out.
        /// </summary>
        int ProcessCachingDossier(EctdApplication eCTDDossier, bool isManuCache = false);
    }
}
