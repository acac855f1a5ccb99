/*
 * Joins IDBService and IAnnotationDBAccess, and also declares Find, which returns an LmAnnotation
 * for a long key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Contract
{
    public interface IDBAnnotationService : IDBService, IAnnotationDBAccess
    {
        LmAnnotation Find(long param);
    }
}
