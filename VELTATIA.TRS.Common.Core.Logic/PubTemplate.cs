using System;
using System.Data;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// A publishing template (table template, tab template or master page): one ipub_template row
    /// with its options and the DMS rendition of its document.
    /// </summary>
    public abstract class PubTemplate : NameObject, IPubTemplate
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IDBPubTemplateRepository _dbPubTemplateRepository;
        private IDmsRendition _document;

        #region Dependencies

        [Dependency]
        public Func<IDBPubTemplateRepository> GetDBPubTemplateRepository { get; set; }

        /// <summary>
        /// Resolved on first use and then reused.
        /// </summary>
        protected IDBPubTemplateRepository DBPubTemplateRepository
        {
            get
            {
                if (_dbPubTemplateRepository == null && GetDBPubTemplateRepository != null)
                {
                    _dbPubTemplateRepository = GetDBPubTemplateRepository();
                }
                return _dbPubTemplateRepository;
            }
        }

        [Dependency]
        public Func<IDmsRendition> GetDmsRendition { get; set; }

        [Dependency]
        public Func<IPublication> GetPublicationService { get; set; }

        #endregion

        #region Properties

        public IpubTemplate DataModel { get; set; } = new IpubTemplate();

        public override long ID
        {
            get => DataModel.TemplateKey;
            set => DataModel.TemplateKey = value;
        }

        public override string Name
        {
            get => DataModel.Name;
            set => DataModel.Name = value;
        }

        /// <summary>
        /// The options string as stored; the derived templates parse their own format.
        /// </summary>
        public virtual string Options
        {
            get => DataModel.Options;
            set => DataModel.Options = value;
        }

        public abstract TemplateType Type { get; }

        /// <summary>
        /// The rendition of the template's document; read from the stored rendition key on first use.
        /// Setting it also sets the key that is saved.
        /// </summary>
        public IDmsRendition Document
        {
            get
            {
                if (_document == null && DataModel.DmsRenditionKey.HasValue && GetDmsRendition != null)
                {
                    _document = GetDmsRendition().GetByRenditionKey(DataModel.DmsRenditionKey.Value);
                }
                return _document;
            }
            set
            {
                _document = value;
                DataModel.DmsRenditionKey = value?.ID;
            }
        }

        #endregion

        #region DB Methods

        /// <summary>
        /// Fills this template from a row and returns its data model; a row that does not convert
        /// leaves the model unchanged.
        /// </summary>
        public IpubTemplate Data2Object(DataRow row)
        {
            try
            {
                DataModel = row.ConvertToModel<IpubTemplate>();
                _document = null;
            }
            catch (Exception ex)
            {
                Log.Error("Data2Object throws exception", ex);
            }
            return DataModel;
        }

        public void InsertDb()
        {
            PrepareDataModel();
            ID = DBPubTemplateRepository.AddNew(DataModel) ?? 0;
        }

        public void UpdateDb()
        {
            PrepareDataModel();
            DBPubTemplateRepository.Update(DataModel);
        }

        /// <summary>
        /// Marks the template deleted; Remove takes the row away for good.
        /// </summary>
        public void DeleteDb()
        {
            DBPubTemplateRepository.Delete(ID);
        }

        /// <summary>
        /// Type, options and document key go to the data model before every save.
        /// </summary>
        private void PrepareDataModel()
        {
            DataModel.Type = (long)Type;
            DataModel.Options = Options;
            if (_document != null)
            {
                DataModel.DmsRenditionKey = _document.ID;
            }
        }

        #endregion

        /// <summary>
        /// Templates sort by name, ignoring case.
        /// </summary>
        public int CompareTo(object obj)
        {
            return string.Compare(Name, (obj as IPubTemplate)?.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override void Dispose()
        {
            GetDBPubTemplateRepository = null;
            _document = null;
        }
    }
}
