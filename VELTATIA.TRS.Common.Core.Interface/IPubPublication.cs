/*
 * Declares publication-tree queries that return DataSets, and combining one user's privileges
 * across publication, type, product and category keys. It also lists the granted publications,
 * mapped to the IpubPublication data object.
 */
using System;
using System.Collections;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public  interface IPubPublication : IWCFObject<IpubPublication>
    {
        /// <summary>
        /// A settable factory delegate that callers invoke to get an IPubPublication instance.
        /// </summary>
        Func<IPubPublication> GetPubPublication { get; set; }

        IPrivileges GetCombinedPublicationUserPrivilege(DataSet dsPriv, long publicationkey, long pubtypekey, long productkey, long categorykey, ISecurityObject secu);

        DataSet GetPublicationTree(bool bAllTree, bool bAllPubColumn);

        DataSet GetGrantedPublicationDataSet(ISecurityObject user, bool combined, bool bAllColumn);

        CollectionBase GetGrantedPubPublications();

        DataSet GetPublicationTreeByPublicationId(long publicationId, bool bAllTree, bool bAllPubColumn);
    }
}
