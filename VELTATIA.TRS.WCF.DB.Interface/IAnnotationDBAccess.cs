/*
 * Annotation access: add, update and delete LmAnnotation records, and queries keyed by source
 * document key. Most queries come in pairs: a Specific form that also takes a group name, and a
 * General form that does not.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IAnnotationDBAccess
    {
        long? AddNew(LmAnnotation param);
        long? Update(LmAnnotation param);
        long? Delete(long param);
        DataSet GetSpecificAnnotation(long srcDocKey, string owner, string groupName);
        DataSet GetGeneralAnnotation(long srcDocKey, string owner);
        DataSet GetSpecificAnnotationKey(long srcDocKey, string owner, string groupName);
        DataSet GetGeneralAnnotationKey(long srcDocKey, string owner);
        DataSet GetSpecificUsers(long srcDocKey, string groupName);
        DataSet GetGeneralUsers(long srcDocKey);
        DataSet GetSpecificAnnotationCount(long srcDocKey, string groupName);
        DataSet GetGeneralAnnotationCount(long srcDocKey);
        /// <summary>
        /// Both Exist methods return a bool instead of a DataSet, unlike the other queries.
        /// </summary>
        bool ExistMigratedSpecificAnnotation(long srcDocKey, string groupName);
        bool ExistMigratedGeneralAnnotation(long srcDocKey);
        DataSet GetPublicGeneralUsers(long srcDocKey);
        DataSet GetPublicSpecificUsers(long srcDocKey, string groupName);
        /// <summary>
        /// Report queries filter on two separate date ranges, one for the source and one for the
        /// destination. The Ectd form names application and sequence pairs, and the Pub form names
        /// publication and volume.
        /// </summary>
        DataTable GetEctdVirtualAnnotationForReport(string sourceApplication, string sourceSequence, string destApplication, string destSequence, string title, string file, DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate);
        DataTable GetPubVirtualAnnotationForReport(string publication, string volume, string title, string file, DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate);
    }
}
