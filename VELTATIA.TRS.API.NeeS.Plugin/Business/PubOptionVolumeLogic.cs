/*
 * Maps a publication's volume options and cover page to and from PubOptionVolumeModel.
 * InitializeVolume, reached through GetVolumeData, reads format, threshold, volume size and cover
 * settings into the model. SaveVolume, SaveVolumeProperties and SaveCoverPagePropeties write the
 * model back; the two that handle the cover first read the chosen cover file into _coverDocData,
 * which CreateCoverPage and CreateCoverDoc then turn into a rendition, so one of those save
 * methods must run before either of them. Only SaveCoverPagePropeties writes the cover page with
 * InsertDb, UpdateDb or DeleteDb and keeps the volumes' cover nodes in step.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using Microsoft.AspNetCore.Http;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class PubOptionVolumeLogic : BaseNeeSLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private DmsContent _coverDoc;
        private ICoverPage _coverPage;
        private IDmsRendition _dmsRendition;
        private TemplateLogic _templateLogic;
        private PubDragDropLogic _pubDragDrop;
        private PublicationImportLogic _pubImport;
        /// <summary>
        /// Holds the cover content set by the last save method; CreateCoverDoc builds the rendition
        /// from it and returns null while it has no DmsFile.
        /// </summary>
        private DmsContent _coverDocData;

        /// <summary>
        /// Each factory below backs a protected property that resolves its service on first use and
        /// caches it, returning null while no factory is injected; the save methods call this first
        /// factory directly rather than the cached property.
        /// </summary>
        [Dependency] public Func<DmsContent> GetCoverDocService { get; set; }
        protected DmsContent CoverDocService
        {
            get
            {
                if (_coverDoc == null && GetCoverDocService != null)
                {
                    _coverDoc = GetCoverDocService();
                }
                return _coverDoc;
            }
        }
        [Dependency] public Func<ICoverPage> GetCoverPageService { get; set; }
        protected ICoverPage CoverPageService
        {
            get
            {
                if (_coverPage == null && GetCoverPageService != null)
                {
                    _coverPage = GetCoverPageService();
                }
                return _coverPage;
            }
        }

        [Dependency] public Func<IDmsRendition> GetDmsRenditionService { get; set; }
        protected IDmsRendition DmsRenditionService
        {
            get
            {
                if (_dmsRendition == null && GetDmsRenditionService != null)
                {
                    _dmsRendition = GetDmsRenditionService();
                }
                return _dmsRendition;
            }
        }

        [Dependency] public Func<TemplateLogic> GetTemplateService { get; set; }
        protected TemplateLogic TemplateLogicService
        {
            get
            {
                if (_templateLogic == null && GetTemplateService != null)
                {
                    _templateLogic = GetTemplateService();
                }
                return _templateLogic;
            }
        }

        [Dependency] public Func<PubDragDropLogic> GetPubDragDropLogicService { get; set; }
        protected PubDragDropLogic PubDragDropLogicService
        {
            get
            {
                if (_pubDragDrop == null && GetPubDragDropLogicService != null)
                {
                    _pubDragDrop = GetPubDragDropLogicService();
                }
                return _pubDragDrop;
            }
        }

        [Dependency] public Func<PublicationImportLogic> GetPubImportLogicService { get; set; }
        protected PublicationImportLogic PubImportLogicService
        {
            get
            {
                if (_pubImport == null && GetPubImportLogicService != null)
                {
                    _pubImport = GetPubImportLogicService();
                }
                return _pubImport;
            }
        }
        /// <summary>
        /// Only passes the HTTP context accessor on to BaseNeeSLogic.
        /// </summary>
        public PubOptionVolumeLogic(IHttpContextAccessor httpContextAccessor)
           : base(httpContextAccessor)
        {

        }
        /// <summary>
        /// Awaits InitializeVolume and rewraps its result in a completed task.
        /// </summary>
        public async Task<PubOptionVolumeModel> GetVolumeData(IPublication publication)
        {
            return await Task.FromResult(await InitializeVolume(publication));
        }

        public async Task<PubOptionVolumeModel> InitializeVolume(IPublication publication)
        {
            PubOptionVolumeModel volumeModel = new();
            var masterPages = await TemplateLogicService.GetMasterPage();

            // Only an exactly empty format becomes "Default"; a null format is copied through as
            // null.
            if (publication.PubOptions.VolumeFormat != String.Empty)
            {
                volumeModel.VolumeFormat = publication.PubOptions.VolumeFormat;
            }
            else
            {
                volumeModel.VolumeFormat = "Default";
            }
            // The model carries threshold and size as text; the save methods parse them back with
            // Convert.ToInt32.
            volumeModel.Threshold = publication.PubOptions.Threshold.ToString();
            // volume size is N/A for voice output
            if (publication.PubOptions.OutputType != OutputType.VOICE)
            {
                // A size of Int32.MaxValue is not copied and the model keeps its default; the size
                // is also copied only when that default is not the empty string.
                if (volumeModel.VolumeSize != String.Empty && publication.VolumeSize != Int32.MaxValue)
                {
                    volumeModel.VolumeSize = publication.VolumeSize.ToString();
                }
            }
            else
            {
                volumeModel.VolumeSize = "N/A";
            }
            // A cover counts as present only when the whole chain down to Version.Document exists;
            // e.g. a cover page whose Document has no Version gives InsertVolumeCover false.
            if (publication.CoverPage == null || publication.CoverPage.Document == null || publication.CoverPage.Document.Version == null || publication.CoverPage.Document.Version.Document == null)
            {
                volumeModel.InsertVolumeCover = false;
            }
            else
            {
                volumeModel.InsertVolumeCover = true;
                volumeModel.VolumeCover = publication.CoverPage.Document.Version.Document.ReferencePath;
                // MasterPageID is set only if the cover's master page is among the pages from
                // GetMasterPage; otherwise the model keeps its default.
                if (publication.CoverPage.MasterPage != null)
                {
                    foreach (MasterPageModel tempMaster in masterPages)
                    {
                        if (tempMaster != null)
                        {
                            if (tempMaster.ID == publication.CoverPage.MasterPage.ID)
                            {
                                volumeModel.MasterPageID = tempMaster.ID;
                                break;
                            }
                        }
                    }
                }
                volumeModel.CountCover = publication.CoverPage.CountAsPage;
            }

            return await Task.FromResult(volumeModel);
        }

        public void SaveVolume(ref IPublication publication, PubOptionVolumeModel volumeModel)
        {
            try
            {
                // _coverDocData is reset from the factory on each save and replaced only when a
                // cover path is given and ReadFile returns a file.
                _coverDocData = GetCoverDocService();
                if (!String.IsNullOrEmpty(volumeModel.VolumeCover))
                {
                    try
                    {
                        DmsFile coverDocFile = PubImportLogicService.ReadFile(volumeModel.VolumeCover);
                        if (coverDocFile != null)
                            _coverDocData = new DmsContent(coverDocFile, coverDocFile.ContentType);
                    }
                    catch
                    {
                        // Any read failure becomes a localized not-exist message and the original
                        // exception is dropped; the outer catch logs and rethrows it.
                        throw new Exception(NeeSLocalizer["NeeSPlugin.COVERPAGE_ERROR_NOT_EXIST"].Value);
                    }
                }

                if (publication.PubOptions.OutputType == OutputType.VOICE)
                {
                    // Voice output, which InitializeVolume shows as N/A, is always stored with
                    // size 250 whatever the model holds.
                    publication.VolumeSize = 250;
                }
                else
                {
                    // Convert.ToInt32 gives 0 for a null string and throws on text such as "N/A",
                    // which reaches the outer catch.
                    publication.VolumeSize = Convert.ToInt32(volumeModel.VolumeSize);
                }

                publication.PubOptions.VolumeFormat = volumeModel.VolumeFormat;
                try
                {
                    // A threshold that cannot be parsed, e.g. "abc", falls back to 30 instead of
                    // failing the save.
                    publication.PubOptions.Threshold = Convert.ToInt32(volumeModel.Threshold);
                }
                catch
                {
                    publication.PubOptions.Threshold = 30;
                }
                // A path that differs from the current cover and yields no file makes
                // CreateCoverPage return null, clearing the cover; nothing is written to the
                // database here.
                publication.CoverPage = volumeModel.InsertVolumeCover ? CreateCoverPage(publication, volumeModel) : null;
            }
            catch (Exception ex)
            {
                Log.Error("SaveVolume throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Sets the same volume fields as SaveVolume, without cover handling, logging or a
        /// surrounding catch, so a bad VolumeSize throws straight to the caller.
        /// </summary>
        public void SaveVolumeProperties(ref IPublication publication, PubOptionVolumeModel volumeModel)
        {
            if (publication.PubOptions.OutputType == OutputType.VOICE)
            {
                publication.VolumeSize = 250;
            }
            else
            {
                publication.VolumeSize = Convert.ToInt32(volumeModel.VolumeSize);
            }

            publication.PubOptions.VolumeFormat = volumeModel.VolumeFormat;
            try
            {
                publication.PubOptions.Threshold = Convert.ToInt32(volumeModel.Threshold);
            }
            catch
            {
                publication.PubOptions.Threshold = 30;
            }
        }
        public void SaveCoverPagePropeties(ref IPublication publication, PubOptionVolumeModel volumeModel)
        {
            // Resets the cover content as SaveVolume does; the rendition built further down comes
            // from what is read here.
            _coverDocData = GetCoverDocService();
            if (!String.IsNullOrEmpty(volumeModel.VolumeCover))
            {
                try
                {
                    DmsFile coverDocFile = PubImportLogicService.ReadFile(volumeModel.VolumeCover);
                    if (coverDocFile != null)
                        _coverDocData = new DmsContent(coverDocFile, coverDocFile.ContentType);
                }
                catch
                {
                    throw new Exception(NeeSLocalizer["NeeSPlugin.COVERPAGE_ERROR_NOT_EXIST"].Value);
                }
            }

            if (publication.CoverPage == null)
            {
                if (volumeModel.InsertVolumeCover)
                {
                    // publication.CoverPage is null at this point, so CreateCoverPage always
                    // builds a new cover rather than reusing one.
                    publication.CoverPage = CreateCoverPage(publication, volumeModel);
                    if (publication.CoverPage == null)
                        return;
                    // The rendition takes the document's page count; a cover of zero pages is
                    // dropped together with the volume cover nodes instead of being inserted.
                    publication.CoverPage.Document.PdfDmsRendition.PageCount = publication.CoverPage.Document.PageCount;
                    if (publication.CoverPage.Document.PdfDmsRendition.PageCount.Value == 0)
                    {
                        publication.CoverPage.DeleteDb();
                        publication.CoverPage = null;
                        (publication.Volumes as VolumeCollection).DeleteCoverNodes();
                    }
                    else
                    {
                        publication.CoverPage.InsertDb();
                        (publication.Volumes as VolumeCollection).CreateCoverNodes();
                    }
                }
            }
            else // coverpage != null
            {
                // Unticking the cover deletes it and its cover nodes and skips every other change
                // in the model.
                if (!volumeModel.InsertVolumeCover)
                {
                    publication.CoverPage.DeleteDb();
                    publication.CoverPage = null;
                    (publication.Volumes as VolumeCollection).DeleteCoverNodes();
                    return;
                }
                // Set by each differing field so UpdateDb and UpdateCoverPages run once, and only
                // when something changed.
                var IsChanged = false;
                if (publication.CoverPage.CountAsPage != volumeModel.CountCover)
                {
                    publication.CoverPage.CountAsPage = volumeModel.CountCover;
                    IsChanged = true;
                }
                IMasterPage masterPage = TemplateLogicService.GetMasterPageId(volumeModel.MasterPageID);
                if (publication.CoverPage.MasterPage == null)
                {
                    if (masterPage != null)
                    {
                        publication.CoverPage.MasterPage = masterPage;
                        // The type moves to PUBLICATION only for a positive ID and is never reset
                        // here, so clearing the master page later leaves the old type.
                        if (volumeModel.MasterPageID > 0)
                        {
                            publication.CoverPage.MasterPageType = MasterPageType.PUBLICATION;
                        }
                        IsChanged = true;
                    }
                }
                else if (masterPage == null)
                {
                    publication.CoverPage.MasterPage = null;
                    IsChanged = true;
                }
                else
                {
                    if (publication.CoverPage.MasterPage.ID != masterPage.ID)
                    {
                        publication.CoverPage.MasterPage = masterPage;
                        if (volumeModel.MasterPageID > 0)
                        {
                            publication.CoverPage.MasterPageType = MasterPageType.PUBLICATION;
                        }
                        IsChanged = true;
                    }
                }
                // A different path replaces the document with one built from the newly read file;
                // the current document is kept if no file was read.
                if (publication.CoverPage.Document?.Version?.Document?.ReferencePath != volumeModel.VolumeCover)
                {
                    // CreateCoverDoc uses the _coverDocData read at the top of this method.
                    IDmsRendition newCoverDoc = CreateCoverDoc();
                    if (newCoverDoc != null)
                    {
                        publication.CoverPage.Document = newCoverDoc;
                        IsChanged = true;
                    }
                }
                if (IsChanged)
                {
                    publication.CoverPage.UpdateDb();
                    (publication.Volumes as VolumeCollection).UpdateCoverPages();
                }
            }
        }

        public ICoverPage CreateCoverPage(IPublication publication, PubOptionVolumeModel volumeModel)
        {
            // this prevent to create new doc every click settings
            if (publication.CoverPage?.Document?.Version?.Document != null && publication.CoverPage.Document.Version.Document.ReferencePath == volumeModel.VolumeCover)
            {
                // The master page is set from the model even when GetMasterPageId returns null,
                // and the existing cover object itself is returned.
                publication.CoverPage.MasterPage = TemplateLogicService.GetMasterPageId(volumeModel.MasterPageID);
                publication.CoverPage.CountAsPage = volumeModel.CountCover;
                if (volumeModel.MasterPageID > 0)
                {
                    publication.CoverPage.MasterPageType = MasterPageType.PUBLICATION;
                }
                return publication.CoverPage;
            }
            // A new cover page gets its rendition from _coverDocData; null is returned when no
            // file was read, and each caller decides what that means.
            ICoverPage coverPage = GetCoverPageService();
            IDmsRendition coverDoc = CreateCoverDoc();
            if (coverDoc == null)
                return null;

            // The page count is taken from the cover file itself through PubDragDropLogic.
            if (_coverDocData.DmsFile != null)
                coverDoc.PageCount = PubDragDropLogicService.GetPageCount(_coverDocData.DmsFile);

            coverPage.Document = coverDoc;
            coverPage.MasterPage = TemplateLogicService.GetMasterPageId(volumeModel.MasterPageID);
            if (volumeModel.MasterPageID > 0)
            {
                coverPage.MasterPageType = MasterPageType.PUBLICATION;
            }
            coverPage.CountAsPage = volumeModel.CountCover;

            return coverPage;
        }

        /// <summary>
        /// Needs a save method to have set _coverDocData first; returns null when that content
        /// holds no file, e.g. when the model gave no cover path.
        /// </summary>
        public IDmsRendition CreateCoverDoc()
        {
            if (_coverDocData.DmsFile == null)
                return null;

            return DmsRenditionService.GetByDmsContent(_coverDocData);
        }
    }
}
