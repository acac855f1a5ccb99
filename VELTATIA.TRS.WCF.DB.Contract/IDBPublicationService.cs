/*
 * Publication service declared directly on IDBService, with no separate access interface. It adds,
 * updates and deletes publications and answers queries that return DataSets, DataTables,
 * IpubExplorer objects or typed lists. AddNew, Update and Delete all return a nullable long, so
 * callers must handle a result with no value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Contract
{
    public interface IDBPublicationService : IDBService
    {
        long? AddNew(Common.Data.Domain.IpubPublication param);
        /// <summary>
        /// Delete takes a long publication key, while AddNew and Update take a whole
        /// IpubPublication.
        /// </summary>
        long? Delete(long param);
        DataSet GetAllPublicationsUsingMasterPage(long masterPageKey);
        DataSet GetAllPublicationsUsingTabTemplate(long tabKey);
        DataSet GetAllPublicationsUsingTocTemplate(long tocKey);
        DataTable GetDmsDocumentsForReport(string publicationName, string volumeName, string dmsName);
        IList<IpubPublication> GetMappedPublications(long applicationId);
        DataSet GetMappedSubmissions(long publicationKey);
        IpubExplorer GetProduct(long publicationKey);
        IpubExplorer GetProductGroup(long publicationKey);
        /// <summary>
        /// The first flag asks for core columns only, and the second says whether deleted rows are
        /// included; GetTemplates takes the same pair of flags.
        /// </summary>
        DataSet GetPublications(Boolean queryCoreColumsOnly, Boolean includeDeleted);
        DataSet GetPublicationsNotInSubPubMapping();
        DataSet GetPublicationsWithNoMetadataValue();
        DataSet GetReferencingPublicationUsingMasterPage(Int64 masterPageKey);
        DataSet GetSimplePublicationbyPubKey(long pubKey);
        IList<VelvovoSubpubmapping> GetSubPubMappings(long publicationKey);
        DataSet GetTemplates(Boolean queryCoreColumsOnly, Boolean includeDeleted);
        DataSet LoadPublication(long publicationKey);
        long? Update(Common.Data.Domain.IpubPublication param);
    }
}
