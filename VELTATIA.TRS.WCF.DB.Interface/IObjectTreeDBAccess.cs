/*
 * Extends IRepository for VelvovoObjecttree with lookups that move one level through the tree in
 * either direction: from a parent key to its children, or from a child key to its parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IObjectTreeDBAccess : IRepository<VelvovoObjecttree>
    {
        /// <summary>
        /// Takes the whole record, whereas the inherited Delete takes only a key.
        /// </summary>
        long? DeleteDataObject(VelvovoObjecttree param);
        DataSet RetrieveAll();
        IEnumerable<long> GetChildrenbyParent(long parentKey);
        IEnumerable<long> GetParentbyChild(long childKey);
        DataSet GetObjectsbyParent(long parentKey);
        DataSet GetObjectsbyChild(long childKey);
        IEnumerable<long> GetObjectKeysbyParent(long parentKey);
        IEnumerable<long> GetObjectKeysbyChild(long childKey);
    }
}
