/*
 * Wraps an eCTD template data model, whose TemplateKey serves as ID and whose Type is exposed
 * directly. The template repository comes from a Unity factory and is created on first use.
 * GetRegionTemplateForSubmission looks up the template for a given submission and returns it as a
 * separate wrapper from the CreateTemplate factory.
 */
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.DB.Interface.Tables;
using System.Data;
using SysStringBuilder = System.Text.StringBuilder;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    /// Summary description for ISMEctdTemplate.
    /// </summary>
    public partial class ISMEctdTemplate : IdObject, IISMEctdTemplate, IWCFObject<Data.Domain.EctdTemplate>
    {
        private IDBEctdTemplateRepository _dbEctdTemplateRepository;

        [global::Unity.Dependency]
        public Func<IDBEctdTemplateRepository> GetDBEctdTemplateRepository { get; set; }
        protected IDBEctdTemplateRepository EctdTemplateRepository
        {
            get
            {
                // Calls the factory once, on first access; the property returns null when no
                // factory was injected.
                if (_dbEctdTemplateRepository == null && GetDBEctdTemplateRepository != null)
                {
                    _dbEctdTemplateRepository = GetDBEctdTemplateRepository();
                }
                return _dbEctdTemplateRepository;
            }
        }

        //***********************
        // PUBLIC PROPERTIES
        //***********************
        public override long ID
        {
            get { return DataModel.TemplateKey; }
            set { DataModel.TemplateKey = value; }
        }

        public string Type
        {
            get { return DataModel.Type; }
            set { DataModel.Type = value; }
        }

        [global::Unity.Dependency]
        public Func<IISMEctdTemplate> CreateTemplate { get; set; }

        public Data.Domain.EctdTemplate DataModel { get; set; } = new Data.Domain.EctdTemplate();


        /// <summary>
        /// Marks the constructor Unity uses when building this object.
        /// </summary>
        [global::Unity.InjectionConstructor]
        public ISMEctdTemplate()
        {
        }

        /// <summary>
        /// Unity calls this empty method after construction and property injection.
        /// </summary>
        [global::Unity.InjectionMethod]
        public void Initialize() { }

        //***********************************************
        // PUBLIC METHODS
        //***********************************************
        // Converts the DataRow to the object
        public Data.Domain.EctdTemplate Data2Object(DataRow row)
        {
            // Assigns the converted row to this object's DataModel and also returns it, so ID and
            // Type change with it.
            return DataModel = row.ConvertToModel<Data.Domain.EctdTemplate>();
        }

        public IISMEctdTemplate GetRegionTemplateForSubmission(IEctdSubmission subm)
        {
            // subm.ID is read directly, so a null submission throws NullReferenceException.
            Data.Domain.EctdTemplate pr = EctdTemplateRepository.GetRegionTemplateForSubmission(subm.ID);

            // A found template goes into a new wrapper while this instance keeps its own
            // DataModel; null means no template was found.
            if (pr != null)
            {
                IISMEctdTemplate result = CreateTemplate();
                result.DataModel = pr;
                return result;
            }
            return null;
        }

    }
}
