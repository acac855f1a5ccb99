/*
 * ACL bitmap access built on the generic VelvovoAclBitmap repository, adding lookups and deletes
 * keyed by user, submission and application.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IAclBitmapDBAccess : IRepository<VelvovoAclBitmap>
    {
        /// <summary>
        /// The key types differ across members: the DataTable lookups take userKey and objectType
        /// as strings, but the list and delete methods take userKey as a long and objectType as an
        /// int, so callers may need to convert.
        /// </summary>
        DataTable GetAclBitmapByUserAndSubmission(string userKey, long submissionKey, string objectType);
        DataTable GetAclBitmapByUserAndApplication(string userKey, long applicationKey, string objectType);
        IList<VelvovoAclBitmap> GetAclBitmapsBySubmission(long submissionKey, int objectType);
        IList<VelvovoAclBitmap> GetAclBitmapsByUser(long userKey, int? objectType = null);
        long? DeleteByUserAndSubmission(long userKey, long submissionKey, int objectType);
        long? DeleteBySubmission(long submissionKey, int objectType);
    }
}
