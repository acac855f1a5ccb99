/*
 * Disposable repository over LmAnnotation with queries per source document. These are split into
 * specific queries filtered by group name and general queries without it, plus report tables.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBAnnotationRepository : IDBAccess, IDisposable, IRepository<LmAnnotation>
    {
        /// <summary>
        /// Writes the private annotation bytes and the deleted value to one annotation key, and
        /// returns a plain long rather than long?.
        /// </summary>
        long UpdateWithKey(long annotationKey, byte[] privateAnnotData, long deleted);
        DataSet GetSpecificAnnotation(long srcDocKey, string owner, string groupName);
        DataSet GetGeneralAnnotation(long srcDocKey, string owner);
        DataSet GetSpecificAnnotationKey(long srcDocKey, string owner, string groupName);
        DataSet GetGeneralAnnotationKey(long srcDocKey, string owner);
        DataSet GetSpecificUsers(long srcDocKey, string groupName);
        DataSet GetGeneralUsers(long srcDocKey);
        /// <summary>
        /// Each specific query pairs with a general one that takes the same arguments minus
        /// groupName; for example, GetSpecificUsers(srcDocKey, groupName) pairs with
        /// GetGeneralUsers(srcDocKey).
        /// </summary>
        DataSet GetSpecificAnnotationCount(long srcDocKey, string groupName);
        DataSet GetGeneralAnnotationCount(long srcDocKey);
        bool ExistMigratedSpecificAnnotation(long srcDocKey, string groupName);
        bool ExistMigratedGeneralAnnotation(long srcDocKey);
        DataSet GetPublicGeneralUsers(long srcDocKey);
        DataSet GetPublicSpecificUsers(long srcDocKey, string groupName);
        /// <summary>
        /// The report queries take text filters and two date ranges, one for the source side and
        /// one for the destination side, each given as start then end.
        /// </summary>
        DataTable GetEctdVirtualAnnotationForReport(string sourceApplication, string sourceSequence, string destApplication, string destSequence, string title, string file, DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate);
        DataTable GetPubVirtualAnnotationForReport(string publication, string volume, string title, string file, DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate);
    }
}
