using System.Collections;
using System.Data;

namespace VELTATIA.TRS.Common.Security.Interface
{
    /// <summary>
    /// An object stored as one database row.
    /// </summary>
    public interface IDbObject
    {
        void InsertDb();

        void UpdateDb();

        void DeleteDb();

        void Db2Object(DataRow row);

        Hashtable Object2Db();
    }
}
