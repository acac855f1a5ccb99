using System;

namespace VELTATIA.TRS.Pub.Main.Base
{
    /// <summary>
    /// ExecuteQuery Flags
    /// </summary>
    [Serializable]
    public enum PublicationExecuteQueryType
    {
        /// <summary>
        /// get only templates
        /// </summary>
        OnlyTemplates,
        /// <summary>
        /// get only Publications
        /// </summary>
        OnlyPublications,
        /// <summary>
        /// get only both
        /// </summary>
        PublicationsAndTemplates
    }
}
