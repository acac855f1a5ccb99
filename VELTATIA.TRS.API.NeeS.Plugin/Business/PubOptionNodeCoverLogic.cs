using System;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using Unity;
using log4net;
using Microsoft.AspNetCore.Http;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class PubOptionNodeCoverLogic : BaseNeeSLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IDmsRendition _dmsRendition;
        private ICoverPage _coverPage;
        private TemplateLogic _templateLogic;
        private PublicationImportLogic _pubImport;
        private PubDragDropLogic _pubDragDrop;

        private DmsContent _coverDocData;
        private DmsContent _coverDoc;

        [Dependency]
        public Func<IDmsRendition> GetDmsRenditionService { get; set; }

        protected IDmsRendition DmsRenditionService
        {
            get
            {
                if (_dmsRendition == null && GetDmsRenditionService != null)
                {
                    _dmsRendition = GetDmsRenditionService.Invoke();
                }

                return _dmsRendition;
            }
        }

        [Dependency]
        public Func<ICoverPage> GetCoverPageService { get; set; }

        protected ICoverPage CoverPageService
        {
            get
            {
                if (_coverPage == null && GetCoverPageService != null)
                {
                    _coverPage = GetCoverPageService.Invoke();
                }

                return _coverPage;
            }
        }

        [Dependency]
        public Func<TemplateLogic> GetTemplateLogicService { get; set; }

        protected TemplateLogic TemplateLogicService
        {
            get
            {
                if (_templateLogic == null && GetTemplateLogicService != null)
                {
                    _templateLogic = GetTemplateLogicService.Invoke();
                }

                return _templateLogic;
            }
        }

        [Dependency]
        public Func<PublicationImportLogic> GetPubImportLogicService { get; set; }

        protected PublicationImportLogic PubImportLogicService
        {
            get
            {
                if (_pubImport == null && GetPubImportLogicService != null)
                {
                    _pubImport = GetPubImportLogicService.Invoke();
                }

                return _pubImport;
            }
        }

        [Dependency]
        public Func<PubDragDropLogic> GetPubDragDropLogicService { get; set; }

        protected PubDragDropLogic PubDragDropService
        {
            get
            {
                if (_pubDragDrop == null && GetPubDragDropLogicService != null)
                {
                    _pubDragDrop = GetPubDragDropLogicService.Invoke();
                }

                return _pubDragDrop;
            }
        }

        [Dependency]
        public Func<DmsContent> GetCoverDocService { get; set; }

        protected DmsContent CoverDocService
        {
            get
            {
                if (_coverDocData == null && GetCoverDocService != null)
                {
                    _coverDocData = GetCoverDocService.Invoke();
                }

                return _coverDocData;
            }
        }

        public PubOptionNodeCoverLogic(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
        }

        public async Task<PubOptionNodeCoverModel> GetNodeCoverData(IPublication publication)
        {
            PubOptionNodeCoverModel data = await InitializeNodeCoverData(publication);

            return await Task.FromResult(data);
        }

        public async Task<PubOptionNodeCoverModel> InitializeNodeCoverData(IPublication publication)
        {
            if (publication.DefaultNodeCoverPage != null)
            {
                PubOptionNodeCoverModel nodeCoverModel = new PubOptionNodeCoverModel(publication.DefaultNodeCoverPage.Document.Version.Document.ReferencePath, publication.DefaultNodeCoverPage.CountAsPage);

                if (publication.DefaultNodeCoverPage.MasterPage != null)
                {
                    nodeCoverModel.MasterPageID = publication.DefaultNodeCoverPage.MasterPage.ID;
                }

                return await Task.FromResult(nodeCoverModel);
            }

            return await Task.FromResult(new PubOptionNodeCoverModel());
        }

        public void SaveNodeCover(ref IPublication publication, PubOptionNodeCoverModel NodeCoverModel)
        {
            _coverDoc = GetCoverDocService();

            if (!string.IsNullOrEmpty(NodeCoverModel.CoverPage))
            {
                try
                {
                    // Try to upload the document
                    var result = PubImportLogicService.ReadFile(NodeCoverModel.CoverPage);

                    if (result != null)
                    {
                        _coverDoc = new DmsContent(result, result.ContentType);                        
                    }
                }
                catch 
                {
                    throw new Exception(NeeSLocalizer["NeeSPlugin.COVERPAGE_ERROR_NOT_EXIST"].Value);
                }
            }

            try
            {
                IPublication pubTmp = publication;

                publication.DefaultNodeCoverPage = CreateNodeCoverPage(pubTmp, NodeCoverModel);
            }
            catch (Exception ex)
            {
                Log.Error("SaveNodeCover throw error: ", ex);
                throw;
            }
        }

        public void SaveNodeCoverPageProperties(ref IPublication publication, PubOptionNodeCoverModel NodeCoverModel)
        {
            _coverDoc = GetCoverDocService();

            if (!string.IsNullOrEmpty(NodeCoverModel.CoverPage))
            {
                try
                {
                    // Try to upload the document
                    var result = PubImportLogicService.ReadFile(NodeCoverModel.CoverPage);

                    if (result != null)
                    {
                        _coverDoc = new DmsContent(result, result.ContentType);
                    }
                }
                catch
                {
                    throw new Exception(NeeSLocalizer["NeeSPlugin.COVERPAGE_ERROR_NOT_EXIST"].Value);
                }
            }

            try
            {
                bool update = false;
                IMasterPage masterPage = TemplateLogicService.GetMasterPageId(NodeCoverModel.MasterPageID);

                //Default node cover page is not create
                if (publication.DefaultNodeCoverPage == null)
                {
                    IPublication pubTmp = publication;

                    publication.DefaultNodeCoverPage = CreateNodeCoverPage(pubTmp, NodeCoverModel);

                    if (publication.DefaultNodeCoverPage == null)
                    {
                        return;
                    }

                    publication.DefaultNodeCoverPage.Document.PdfDmsRendition.PageCount = publication.DefaultNodeCoverPage.Document.PageCount;

                    if (publication.DefaultNodeCoverPage.Document.PdfDmsRendition.PageCount.Value == 0)
                    {
                        publication.DefaultNodeCoverPage.DeleteDb();
                        publication.DefaultNodeCoverPage = null;

                        return;
                    }
                    publication.DefaultNodeCoverPage.InsertDb();
                }
                else 
                {
                    if (publication.DefaultNodeCoverPage.CountAsPage != NodeCoverModel.CountCover)
                    {
                        publication.DefaultNodeCoverPage.CountAsPage = NodeCoverModel.CountCover;
                        update = true;
                    }

                    if (publication.DefaultNodeCoverPage.MasterPage == null)
                    {
                        if (masterPage != null)
                        {
                            publication.DefaultNodeCoverPage.MasterPage = masterPage;

                            if (NodeCoverModel.MasterPageID > 0)
                            {
                                publication.DefaultNodeCoverPage.MasterPageType = MasterPageType.Delivered;
                            }

                            update = true;
                        }
                    }
                    else
                    {
                        if (masterPage == null)
                        {
                            publication.DefaultNodeCoverPage.MasterPage = null;
                            update = true;
                        }
                        else
                        {
                            if (publication.DefaultNodeCoverPage.MasterPage.ID != masterPage.ID)
                            {
                                publication.DefaultNodeCoverPage.MasterPage = masterPage;

                                if (NodeCoverModel.MasterPageID > 0)
                                {
                                    publication.DefaultNodeCoverPage.MasterPageType = MasterPageType.Delivered;
                                }

                                update = true;
                            }
                        }
                    }

                    if (publication.DefaultNodeCoverPage.Document.Version.Document.ReferencePath != NodeCoverModel.CoverPage)
                    {
                        var coverDocument = CreateCoverDoc();

                        if (coverDocument != null)
                        {
                            publication.DefaultNodeCoverPage.Document = coverDocument;
                            update = true;
                        }
                    }

                    if (update)
                    {
                        publication.DefaultNodeCoverPage.UpdateDb();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("SaveNodeCoverPageProperties throw error: ", ex);
                throw;
            }
        }

        public ICoverPage CreateNodeCoverPage(IPublication publication, PubOptionNodeCoverModel NodeCoverModel)
        {
            IMasterPage masterPage = TemplateLogicService.GetMasterPageId(NodeCoverModel.MasterPageID);

            if (publication.DefaultNodeCoverPage != null && publication.DefaultNodeCoverPage.Document.Version.Document.ReferencePath == NodeCoverModel.CoverPage)
            {
                publication.DefaultNodeCoverPage.MasterPage = masterPage;
                publication.DefaultNodeCoverPage.CountAsPage = NodeCoverModel.CountCover;

                if (NodeCoverModel.MasterPageID > 0)
                {
                    publication.DefaultNodeCoverPage.MasterPageType = MasterPageType.Delivered;
                }

                return publication.DefaultNodeCoverPage;
            }

            ICoverPage coverPage = GetCoverPageService();

            var document = CreateCoverDoc();

            if (document == null) 
            {
                return null;
            }

            if (_coverDoc.DmsFile != null)
            {
                document.PageCount = PubDragDropService.GetPageCount(_coverDoc.DmsFile);
            }

            coverPage.Document = document;
            coverPage.MasterPage = masterPage;

            if (NodeCoverModel.MasterPageID > 0)
            {
                coverPage.MasterPageType = MasterPageType.Delivered;
            }

            coverPage.CountAsPage = NodeCoverModel.CountCover;
            
            return coverPage;
        }

        public IDmsRendition CreateCoverDoc()
        {
            if (_coverDoc.DmsFile == null)
            {
                return null;
            }

            var document = DmsRenditionService.GetByDmsContent(_coverDoc);
       
            return document;
        }
    }
}
