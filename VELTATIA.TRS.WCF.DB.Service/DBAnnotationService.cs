using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBAnnotationService served in process by AnnotationDBAccess.
    /// </summary>
    public class DBAnnotationService : AnnotationDBAccess, IDBAnnotationService
    {
        /// <summary>
        /// The annotation table has no single-row read; callers read through the Query methods.
        /// </summary>
        public LmAnnotation Find(long param)
        {
            throw new NotSupportedException();
        }
    }
}
