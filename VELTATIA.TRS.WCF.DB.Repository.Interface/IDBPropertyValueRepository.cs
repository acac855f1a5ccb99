/*
 * Extends IRepository<VelvovoPropertyValue> with an int-keyed read and UpdatePublicationStatus,
 * which takes an old name string and a new one.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBPropertyValueRepository : IDBAccess, IDisposable, IRepository<VelvovoPropertyValue>
    {
        DataSet OpenPropertyValue(int propertykey);
        long UpdatePublicationStatus(string oldName, string newName);
    }
}
