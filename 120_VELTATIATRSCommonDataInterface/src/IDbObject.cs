using System.Collections;
using System.Data;

namespace VELTATIA.TRS.Common.Data.Interface
{
    /// <summary> An object read from a data row and written back as column values. </summary>
    public interface IDbObject
    {
        void Db2Object(DataRow row);
        Hashtable Object2Db();
        void InsertDb();
        void UpdateDb();
        void DeleteDb();
    }
}
