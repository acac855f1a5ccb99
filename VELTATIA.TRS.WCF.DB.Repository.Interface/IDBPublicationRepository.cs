/*
 * Declares IpubPublication access with add, update, delete and a three-argument UpdateBy3Param. It
 * finds publications by master page, tab or TOC template, and lists them filtered by core-columns
 * and deleted flags. It also covers submission mapping queries, privilege and existence checks,
 * and report DataTables. Most reads return a DataSet, and a few return IpubExplorer, IList or
 * bool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBPublicationRepository : IDBAccess, IDisposable
    {
        long? AddNew(Common.Data.Domain.IpubPublication param);
        long? Update(Common.Data.Domain.IpubPublication param);
        long? Delete(long param);
        DataSet GetAllPublicationsUsingMasterPage(long masterPageKey);
        DataSet GetAllPublicationsUsingTabTemplate(long tabKey);
        DataSet GetAllPublicationsUsingTocTemplate(long tocKey);
        /// <summary>
        /// publicationTypeKey is nullable, so callers may pass null for it.
        /// </summary>
        long? UpdateBy3Param(long publicationKey, String publicationName, long? publicationTypeKey);
        DataSet LoadPublication(long publicationKey);
        /// <summary>
        /// These three listings take the same two flags, queryCoreColumsOnly and includeDeleted, in
        /// the same order.
        /// </summary>
        DataSet GetPublicationsAndTemplates(Boolean queryCoreColumsOnly, Boolean includeDeleted);
        DataSet GetPublications(Boolean queryCoreColumsOnly, Boolean includeDeleted);
        DataSet GetTemplates(Boolean queryCoreColumsOnly, Boolean includeDeleted);
        DataSet GetReferencingPublicationUsingMasterPage(Int64 masterPageKey);
        IpubExplorer GetProductGroup(long publicationKey);
        DataSet GetPublicationsNotInSubPubMapping();
        DataSet GetPublicationsWithNoMetadataValue();
        IpubExplorer GetProduct(long publicationKey);
        DataSet GetMappedSubmissions(long publicationKey);
        IList<VelvovoSubpubmapping> GetSubPubMappings(long publicationKey);
        /// <summary>
        /// Checks publication type id and name together and returns a bool.
        /// </summary>
        bool IsPublicationExist(long publicationTypeId, string publicationName);
        IList<IpubPublication> GetMappedPublications(long applicationId);
        DataSet GetSimplePublicationbyPubKey(long pubKey);
        /// <summary>
        /// Takes a security id, a combined flag, and pubId, pubtypeId, productId and catId as long
        /// values.
        /// </summary>
        DataSet GetAllPrivilges(long securityId, bool combined, long pubId, long pubtypeId, long productId, long catId);
        DataTable GetObjectInfoReport(string publication, string volume, string dms);
        DataTable GetDmsDocumentsForReport(string publicationName, string volumeName, string dmsName);
        DataTable GetPublicationInStatusForReport(string publication, string status);
    }
}
