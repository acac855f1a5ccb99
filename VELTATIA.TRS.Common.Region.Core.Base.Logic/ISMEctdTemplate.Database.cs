namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public partial class ISMEctdTemplate
    {
        /// <summary>
        /// The key the repository returns becomes the template's ID.
        /// </summary>
        public void InsertDb()
        {
            ID = EctdTemplateRepository.AddNew(DataModel) ?? 0;
        }

        public void UpdateDb()
        {
            EctdTemplateRepository.Update(DataModel);
        }

        public void DeleteDb()
        {
            EctdTemplateRepository.Delete(ID);
        }
    }
}
