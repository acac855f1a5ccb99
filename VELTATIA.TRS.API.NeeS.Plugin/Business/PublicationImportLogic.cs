using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Logic;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Main.Logic;
using VELTATIA.TRS.Pub.Main.Logic.ImportEngine;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class PublicationImportLogic : BaseNeeSLogic
    {
        #region Services

        IImportEngineLogic _importEngineLogic = null;

        /// <summary>
        /// Gets the import engine logic.
        /// </summary>
        /// <value>The import engine logic.</value>
        [Dependency]
        public Func<IImportEngineLogic> GetImportEngineLogic { get; set; }

        public IImportEngineLogic ImportEngineLogic
        {
            get
            {
                if (_importEngineLogic == null && GetImportEngineLogic != null)
                {
                    _importEngineLogic = GetImportEngineLogic();
                }
                return _importEngineLogic;
            }
        }

        IImportIxp3Logic _importIxp3Logic = null;
        [Dependency]
        public Func<IImportIxp3Logic> GetImportIxp3Logic { get; set; }

        public IImportIxp3Logic ImportIxp3Logic
        {
            get
            {
                if (_importIxp3Logic == null && GetImportIxp3Logic != null)
                {
                    _importIxp3Logic = GetImportIxp3Logic();
                }
                return _importIxp3Logic;
            }
        }

        IPublicationExplorerLogic _publicationExplorerService = null;

        /// <summary>
        /// Gets the publication explorer service.
        /// </summary>
        /// <value>The publication explorer service.</value>
        [Dependency]
        public Func<IPublicationExplorerLogic> GetPublicationExplorerService { get; set; }

        protected IPublicationExplorerLogic PublicationExplorerService
        {
            get
            {
                if (_publicationExplorerService == null && GetPublicationExplorerService != null)
                {
                    _publicationExplorerService = GetPublicationExplorerService();
                }
                return _publicationExplorerService;
            }
        }

        PublicationLogic _publicationLogicService = null;

        /// <summary>
        /// Gets the publication logic service.
        /// </summary>
        /// <value>The publication logic service.</value>
        [Dependency]
        public Func<PublicationLogic> GetPublicationLogicService { get; set; }

        protected PublicationLogic PublicationLogicService
        {
            get
            {
                if (_publicationLogicService == null && GetPublicationLogicService != null)
                {
                    _publicationLogicService = GetPublicationLogicService();
                }
                return _publicationLogicService;
            }
        }

        PublicationExplorerLogic _publicationExplorerLogic = null;

        /// <summary>
        /// Gets the publication explorer logic.
        /// </summary>
        /// <value>The publication explorer logic.</value>
        [Dependency]
        public Func<PublicationExplorerLogic> GetPublicationExplorerLogic { get; set; }

        protected PublicationExplorerLogic PublicationExplorerLogicService
        {
            get
            {
                if (_publicationExplorerLogic == null && GetPublicationExplorerLogic != null)
                {
                    _publicationExplorerLogic = GetPublicationExplorerLogic();
                }
                return _publicationExplorerLogic;
            }
        }

        #endregion Services

        /// <summary>
        /// Gets the publication.
        /// </summary>
        /// <value>The publication.</value>
        [Dependency]
        public Func<PublicationLogic> GetPublicationLogic { get; set; }

        /// <summary>
        /// Creates the category.
        /// </summary>
        /// <value>The create category.</value>
        [Dependency]
        public Func<ICategory> CreateCategory { get; set; }

        /// <summary>
        /// Create import engine
        /// </summary>
        [Dependency]
        public Func<DmsFile, ImportEngine> CreateImportEngine { get; set; }

        /// <summary>
        /// Create pub drop drag
        /// </summary>
        [Dependency]
        public Func<PubDragDrop> CreatePubDragDrop { get; set; }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public async Task<ImportPublicationModel> GetPublicationName(ImportPubNameModel publicationClientObject)
        {
            try
            {
                var velvovoFileFolder = publicationClientObject.FileFolder;
                var dmsFile = ReadFile(velvovoFileFolder);
                PubImportModel publication;
                ImportType importType;
                ParseFileXml(publicationClientObject, dmsFile, out publication, out importType);
                
                PubImportControlModel control = SetStatusUIControl(ref publication, dmsFile, importType);
                
                var newPublicationModel = publication;

                var data = new ImportPublicationModel
                {
                    Publication = newPublicationModel,
                    Control = control,
                };

                return await Task.FromResult(data);
            }
            catch (Exception ex)
            {
                Log.Error("GetPublicationName throw error: ", ex);
                throw ex;
            }
        }

        public async Task<VELTATIA.TRS.Pub.Framework.Interface.ICustomObject> GetImportInfomation(PubImportModel newPublicationModel)
        {
            try
            {
                var ixpFile = this.ReadFile(newPublicationModel.FileFolder);
                var importEngine = this.CreateImportEngine(ixpFile);
                if (
                        (newPublicationModel.ImportType != null && // if is a template and has a pub template
                            (newPublicationModel.ImportType.Equals("VELVOVO 3.X Template")
                                && !newPublicationModel.UseIxp3Properties
                                && newPublicationModel.PublicationTemplateID > 0
                            )
                            ||
                            (newPublicationModel.ImportType.StartsWith("eCTD")  // If importing eCTD need to use pub Template properties
                              && newPublicationModel.PublicationTemplateID > 0
                            )
                        )
                   )
                {
                    newPublicationModel.UsePropertiesPubTemplate = true;
                }

                VELTATIA.TRS.Pub.Framework.Interface.ICustomObject customObject;

                if (newPublicationModel.CategoryID != 0 && newPublicationModel.ProductID != 0 && newPublicationModel.PublicationTypeID != 0)
                {
                    customObject = await this.GetPublicationLogic().InitDataPublication(newPublicationModel);
                }
                else
                {
                    var newPub = this.PublicationExplorerService.GetPublicationService();
                    customObject = this.PublicationExplorerService.GetCustomObject();
                    customObject.Initialize(newPub);
                    newPub.GetProperties(ObjectUtility.CorePropertySets.PubOptions);
                    if (newPublicationModel.UsePropertiesPubTemplate)
                    {
                        var templatePublication = await this.GetPublicationLogic().GetPublication(newPublicationModel.PublicationTemplateID);
                        new PublicationTemplateUtilities().SetPubFromTemplate(newPub, templatePublication);
                    }
                    newPub = null;
                }

                this.SetObjects(newPublicationModel, ref customObject, ref importEngine);
                if (newPublicationModel.UseIxp3Properties)
                {
                    this.ImportIxp3Logic.SetPubFromIxp3(ref customObject, ixpFile);
                }

                var publication = customObject.Publication;
                var importType = importEngine.ImportType;
                this.ValidateVersionRegion(ixpFile, ref publication, importType);
                await this.ValidatedExists(newPublicationModel, publication);
                customObject.Tag = importEngine;

                return customObject;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public DmsFile ReadFile(string fileName)
        {
            DmsFile dmsFile = null;
            try
            {
                var helper = this.GetServiceHelper();
                fileName = fileName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                var dmsVolume = helper.DmsManager.GetDmsVolumeFromFullPath(fileName);
                if (dmsVolume != null)
                {
                    if (helper.DmsManager.LoginProcedure(dmsVolume, null))
                    {
                        var filenameExt = Path.GetExtension(fileName).Replace(".", "");
                        var dmsVolumeName = dmsVolume.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                        var rootIndex = fileName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).IndexOf(dmsVolumeName);
                        var filePath = fileName.Substring(rootIndex + dmsVolume.Name.Length);
                        using (var dmsRepository = helper.GetDmsMetaRepository())
                        {
                            dmsFile = dmsRepository.VolumeGetDmsFileFromPath(dmsVolume, filePath, filenameExt);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("ReadFile throw exception", ex);
                throw ex;
            }
            return dmsFile;
        }

        public void ParseFileXml(ImportPubNameModel newPublicationModel, DmsFile dmsFile, out PubImportModel publicationModel, out ImportType importType)
        {
            publicationModel = new PubImportModel();
            var importEngine = this.CreateImportEngine(dmsFile);
            importType = importEngine.ImportType;
            if (!importEngine.IsValidImport())
            {
                throw new InvalidOperationException("Please select a valid file.");
            }

            switch (newPublicationModel.ImportType)
            {
                case "eCTD":
                    if (importEngine.ImportType != ImportType.eCTD)
                        throw new InvalidOperationException("Please select a matching type.");
                    break;

                case "VELVOVO 2.X Publication":
                    if (importEngine.ImportType != ImportType.VELVOVO20)
                        throw new InvalidOperationException("Please select a matching type.");
                    break;

                case "VELVOVO 3.X Template":
                case "VELVOVO 3.X Publication":
                    if (importEngine.ImportType != ImportType.VELVOVO30 && importEngine.ImportType != ImportType.VELVOVO30Template)
                        throw new InvalidOperationException("Please select a matching type.");
                    break;

                default:
                    throw new InvalidOperationException("Please select a valid type.");
            }

            newPublicationModel.FileFolder = dmsFile.FullPath;
            using (var dmsMetaRepository = ImportEngineLogic.ServiceHelper.GetDmsMetaRepository())
            {
                var pubFolder = dmsMetaRepository.ObjectGetParent(dmsFile) as DmsFolder;
                if (pubFolder != null)
                {
                    DmsFolder pubCategoryFolder = dmsMetaRepository.ObjectGetParent(pubFolder) as DmsFolder;
                    if (pubCategoryFolder != null)
                    {
                        publicationModel.Name = pubCategoryFolder.Name;
                    }
                }
            }
        }

        public PubImportControlModel SetStatusUIControl(ref PubImportModel newPublicationModel, DmsFile dmsFile, ImportType importType)
        {
            var result = new PubImportControlModel();
            if (importType == ImportType.VELVOVO30)
            {
                string pubNameLocal;
                string pubOutputLocationLocal;
                string pubOutputTypeLocal;
                result.OutputTypeEnable = !ImportIxp3Logic.ReadIxp3OutputType(dmsFile, out pubNameLocal, out pubOutputLocationLocal, out pubOutputTypeLocal);
                if (pubNameLocal != string.Empty)
                {
                    newPublicationModel.Name = pubNameLocal;
                }

                if (pubOutputTypeLocal != string.Empty)
                {
                    newPublicationModel.OutputType = (OutputType)Enum.Parse(typeof(OutputType), pubOutputTypeLocal);
                }

                if (pubOutputLocationLocal != string.Empty)
                {
                    newPublicationModel.OutputLocation = pubOutputLocationLocal;
                }

                result.PublicationNameEnable = false;
                newPublicationModel.OverrideIxp3Name = false;
            }
            else
            {
                result.OutputTypeEnable = true;
                result.PublicationNameEnable = true;
            }

            return result;
        }

        private void ValidateVersionRegion(DmsFile dmsFile, ref IPublication publication, ImportType importType)
        {
            string requiredVer;
            string requiredReg;
            if (!this.ImportEngineLogic.CheckRegionVersionSupported(importType, dmsFile, out requiredVer, out requiredReg))
            {
                throw new InvalidOperationException(string.Format("You do not have license {0}-{1} to import this publication. Cannot import publication.", requiredVer, requiredReg));
            }
            this.ImportEngineLogic.SetPublicationRegion(importType, dmsFile, ref publication);
        }

        private void SetObjects(PubImportModel newPublicationModel, ref VELTATIA.TRS.Pub.Framework.Interface.ICustomObject customObject, ref ImportEngine importEngine)
        {
            customObject.WizType = WizType.Import;
            customObject.Publication.PubOptions.OutputType = newPublicationModel.OutputType;
            customObject.Publication.PubOptions.ImportType = newPublicationModel.ImportType;
            customObject.Publication.Name = newPublicationModel.Name;
            customObject.Publication.OutPutLocation = StringHelper.IsNullOrEmpty(newPublicationModel.OutputLocation, true) ? null : newPublicationModel.OutputLocation;

            if (newPublicationModel.ImportFile == 0)
                importEngine.DocImportType = DocImportType.ImportDocFromSequence;
            else if (newPublicationModel.ImportFile == 1)
                importEngine.DocImportType = DocImportType.ImportDocFromFile;
            else
                importEngine.DocImportType = DocImportType.ImportDocFromSequenceXML;

            importEngine.OverrideIxpName = newPublicationModel.OverrideIxp3Name ? true : false;
            importEngine.DocNodeNumber = newPublicationModel.DocumentNodeNumber == "Use Default" ? "Default" : newPublicationModel.CreationTimeNodeNumber;
            importEngine.DocTitle = newPublicationModel.DocumentNodeTitle == "Use Default" ? "Default" : newPublicationModel.CreationTimeNodeTitle;
            importEngine.UsePDFTitles = newPublicationModel.UsePDFTitleIfAvailable;
            importEngine.InheritParentNodeNumber = newPublicationModel.InheritFromParentForDocumentwithoutNodeNum;
        }


        public async Task ValidatedExists(PubImportModel newPublicationModel, IPublication publication)
        {
            if (newPublicationModel.ImportType.Equals("VELVOVO 3.X Template"))
            {
                if (publication.TemplateExists(newPublicationModel.Name))
                {
                    throw new InvalidOperationException("This Template already exists! Please specify another name.");
                }
            }
            else
            {
                IPublicationType publicationType = await this.PublicationExplorerLogicService.GetPublicationTypeObject(newPublicationModel.CategoryID, newPublicationModel.ProductID, newPublicationModel.PublicationTypeID);
                if (publication.PublicationExists(newPublicationModel.Name, publicationType))
                {
                    throw new InvalidOperationException("This publication already exists! Please specify another name.");
                }
            }
        }

    }
}
