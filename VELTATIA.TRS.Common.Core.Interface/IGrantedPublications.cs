using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Summary description for IGrantedPublications.
    /// </summary>
    public interface IGrantedPublications : IGrantedObject
    {
        /// <summary>
        /// The publication whose privileges this entry holds.
        /// </summary>
        IPublication Publication { get; set; }

        string ToString();
        DataSet GetAllPrivilgeDataSet(ISecurityObject secu, bool combined, long pubId, long pubtypeId, long productId, long catId);
        DataSet GetAllPrivilgeDataSet(ISecurityObject secu, bool combined, IPublication pub);
        IPublication GetPublication(long pubId);
        /// <summary>
        /// zero2Null is passed on to the lookup as given.
        /// </summary>
        IPrivileges GetGrantedPrivilege(ISecurityObject user, object obj, bool zero2Null);
        IPrivileges GetGrantedPrivilege(DataSet dsPriv, ISecurityObject user, object obj);
        /// <summary>
        /// Adds to the caller's table keyed by long; the four objects name the category, product,
        /// publication type and publication levels.
        /// </summary>
        void AddPrivilege(IDictionary<long, IPrivileges> table, DataSet dsPriv, ISecurityObject user, object oCat, object oProduct, object oPubType, object oPub);
        /// <summary>
        /// Fills four tables through out parameters, one per level from category down to
        /// publication.
        /// </summary>
        void GetCombinePrivilegeTable(ISecurityObject user, out IDictionary<long, IPrivileges> categoryTable, out IDictionary<long, IPrivileges> productTable, out IDictionary<long, IPrivileges> pubtypeTable, out IDictionary<long, IPrivileges> pubTable);
        IGrantedPublications GetGrantedPublication(ISecurityObject user, bool combined, long pubId);
        /// <summary>
        /// coreColumnOnly defaults to false, so all columns are loaded unless asked otherwise.
        /// </summary>
        CollectionBase GetGrantedPublications(ISecurityObject user, bool combined, bool coreColumnOnly = false);
    }
}
