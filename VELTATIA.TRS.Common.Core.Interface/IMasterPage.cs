/*
 * Manages master pages as publication templates: checking whether one is used, listing them,
 * deleting them from a publication, and creating or editing them from DMS content.
 */
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// IMasterPage
    /// </summary>
    public interface IMasterPage : IPubTemplate
    {
        /// <summary>
        /// IsMasterUsed
        /// </summary>
        /// <returns></returns>
        bool IsMasterUsed();

        /// <summary>
        /// GetMasterPageList
        /// </summary>
        /// <returns></returns>
        CollectionBase GetMasterPageList();

        /// <summary>
        /// AllPublicationsUsingThisMaster
        /// </summary>
        /// <returns></returns>
        CollectionBase AllPublicationsUsingThisMaster();

        /// <summary>
        /// Overload limited to the given keys; like the parameterless version it returns an untyped
        /// CollectionBase.
        /// </summary>
        CollectionBase GetMasterPageList(long[] keys);

        /// <summary>
        /// Takes the publication together with the keys to delete; the bool reports the outcome.
        /// </summary>
        bool DeleteMasterPages(IPublication currentPub, long[] keys);

        IMasterPage CreateMasterPage(DmsContent sourceContent);

        /// <summary>
        /// Edits the master page identified by key and returns an IMasterPage, as CreateMasterPage
        /// does.
        /// </summary>
        IMasterPage EditMasterPage(long key, DmsContent sourceContent);
    }
}
