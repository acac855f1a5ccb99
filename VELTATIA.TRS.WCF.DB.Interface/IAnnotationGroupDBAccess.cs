/*
 * Annotation group access: insert an LmAnnotationgroup, find one by key, or look up a group key by
 * name, returned as a DataSet.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IAnnotationGroupDBAccess
    {
        long? AddNew(LmAnnotationgroup param);
        LmAnnotationgroup Find(long annotationgroupKey);
        DataSet GetAnnotationGroupKey(string groupName);
    }
}
