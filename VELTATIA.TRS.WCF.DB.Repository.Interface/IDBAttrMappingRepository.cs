/*
 * Declares writes and DataSet lookups for VelvovoAttrmapping rows. AddNew and Update take the
 * whole entity while Delete takes only a long key. All three return a nullable long, so callers
 * must handle a null outcome.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBAttrMappingRepository : IDBAccess, IDisposable
    {
        long? AddNew(VelvovoAttrmapping param);
        long? Update(VelvovoAttrmapping param);
        long? Delete(long param);
        DataSet GetAllAttributeMappings();
        DataSet GetAttributeMappingsByVolume(string volume);
        DataSet GetAttributeMappingsByAtrributeAndType(string velvovoAttr, string dmsAttr, long attrType);
        DataSet GetAttributeMappings(string velvovoAttr, string dmsAttr, long attrType, long mapType);
    }
}
