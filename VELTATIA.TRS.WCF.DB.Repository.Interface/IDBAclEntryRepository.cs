/*
 * Disposable repository over VelvovoAclentry that adds privilege queries by user, application,
 * submission, product and publication.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBAclEntryRepository : IDBAccess, IDisposable, IRepository<VelvovoAclentry>
    {
        /// <summary>
        /// Deletes by the whole record, alongside the inherited Delete that takes a key.
        /// </summary>
        long? DeleteDbObject(VelvovoAclentry param);
        DataSet GetAclEntryPrivilegeInfor(long userKey);
        /// <summary>
        /// Most queries take a boolean combined or isCombined flag, several also take isUser, and
        /// the parameter order differs between methods, so check each signature before calling.
        /// </summary>
        DataSet GetPrivilegeByUserkey(long userKey, bool isCombined);
        DataSet GetPrivilege(long userKey, long objectKey, int objectType, bool isCombined);
        DataSet GetSubmissionPriv(long securityId, bool combined, long appid);
        /// <summary>
        /// objectTypes is an int array, so one call can cover several object types.
        /// </summary>
        DataSet GetPrivilegeDataSet(long userKey, bool isUser, bool combined, long productId, int[] objectTypes);
        /// <summary>
        /// appNameorKey is typed object, so the signature accepts either a string or a number;
        /// GetApplicationPrivilegeAndDeleted adds an includeDeleted flag after it.
        /// </summary>
        DataSet GetApplicationPrivilege(long userKey, bool isUser, bool combined, object appNameorKey);
        DataSet GetApplicationPriv(long userKey, bool combined, long appid);
        DataSet GetAllPrivilgeDataSet(long userKey, bool combined, long appid, long subid);
        DataSet GetAllPrivilgeDataSetWithoutApplication(long userKey, bool combined);
        DataSet GetSubmissionPrivilege(long userKey, bool combined, bool isUser, long appid);
        DataSet GetObjectKey(long userkey,bool iscombined);
        DataSet GetEctdAclEntriesByProduct(long productId);
        DataSet GetPubAclEntriesByProduct(long productId);
        DataSet GetPublicationPrivileges(long userId, bool isUser, bool combined);
        DataSet GetExtendedAccessDataSet(long securityId, bool combined, long appid);
        DataSet GetApplicationPrivilegeAndDeleted(long userKey, bool isUser, bool combined, object appNameorKey, bool includeDeleted);
    }
}
