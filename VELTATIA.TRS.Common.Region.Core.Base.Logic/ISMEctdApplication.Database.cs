namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public partial class ISMEctdApplication
    {
        /// <summary>
        /// Like InsertDb, the cache is cleared once the row is saved.
        /// </summary>
        public void UpdateDb()
        {
            DBApplicationRepository.Update(DataModel);
            CacheManager.ClearAll();
        }

        public void DeleteDb()
        {
            DBApplicationRepository.Delete(ID);
            CacheManager.ClearAll();
        }
    }
}
