
/*
 * A generic factory whose CreateChannel returns a T, the contract that each derived factory
 * interface fixes.
 */
namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBServiceFactory<T>
    {
        T CreateChannel();
    }
}
