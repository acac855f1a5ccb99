/*
 * ACL entry access with CRUD on single entries through AddNew, Find, Update, Delete and
 * DeleteDbObject, plus many privilege queries that return DataSets. These queries are keyed by
 * user or security id, application, submission or product. Unlike several neighbouring interfaces
 * it does not extend IRepository, so it declares its own CRUD members.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IAclEntryDBAccess
    {
        /// <summary>
        /// appNameorKey is typed object, so the compiler does not check what is passed;
        /// GetApplicationPrivilege takes the same arguments without includeDeleted.
        /// </summary>
        DataSet GetApplicationPrivilegeAndDeleted(Int64 userKey, bool isUser, bool combined, object appNameorKey, bool includeDeleted);
        Int64? AddNew(VelvovoAclentry param);
        VelvovoAclentry Find(Int64 aclEntryKey);
        Int64? Update(VelvovoAclentry param);
        /// <summary>
        /// Delete takes a key, while DeleteDbObject below takes the VelvovoAclentry itself.
        /// </summary>
        Int64? Delete(Int64 param);
        Int64? DeleteDbObject(VelvovoAclentry param);
        DataSet GetObjectKey(Int64 userkey, bool iscombined);
        DataSet GetSubmissionPriv(long securityId, bool combined, long appid);
        /// <summary>
        /// objectTypes is an int array, so one call can cover several object types at once.
        /// </summary>
        DataSet GetPrivilegeDataSet(Int64 userKey, bool isUser, bool combined, Int64 productId, int[] objectTypes);
        DataSet GetApplicationPrivilege(Int64 userKey, bool isUser, bool combined, object appNameorKey);
        DataSet GetAllPrivilgeDataSet(Int64 userKey, bool combined, long appid, long subid);
        DataSet GetAllPrivilgeDataSetWithoutApplication(Int64 userKey, bool combined);
        DataSet GetApplicationPriv(Int64 userKey, bool combined, long appid);
        DataSet GetSubmissionPrivilege(Int64 userKey, bool combined, bool isUser, long appid);
        DataSet GetEctdAclEntriesByProduct(Int64 productId);
        DataSet GetPubAclEntriesByProduct(Int64 productId);
        DataSet GetPublicationPrivileges(Int64 userId, bool isUser, bool combined);
        DataSet GetExtendedAccessDataSet(long securityId, bool combined, long appid);
    }
}
