using System.Data;

namespace VELTATIA.TRS.Common.Data.Interface
{
    /// <summary> An object stored through a data model of type <typeparamref name="T"/>. </summary>
    public interface IWCFObject<T>
    {
        T DataModel { get; set; }
        void InsertDb();
        void UpdateDb();
        void DeleteDb();
        T Data2Object(DataRow row);
    }
}
