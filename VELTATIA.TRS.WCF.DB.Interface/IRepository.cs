/*
 * Sets the common keyed contract that many data-access interfaces here extend; every entry is
 * addressed by a long key.
 */
namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IRepository<T>
    {
        long? AddNew(T param);
        T Find(long param);
        long? Update(T param);
        long? Delete(long param);
    }
}
