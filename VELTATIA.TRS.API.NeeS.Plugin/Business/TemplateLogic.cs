using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Template management of the publishing module: master pages, table templates, tab
    /// templates and publication templates. A template document is read from the DMS, either by
    /// its full path or by its DMS, volume and object id.
    /// </summary>
    public class TemplateLogic : BaseNeeSLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<IMasterPage> GetMasterPageService { get; set; }

        [Dependency]
        public Func<ITableTemplate> GetTableTemplateService { get; set; }

        [Dependency]
        public Func<ITabTemplate> GetTabTemplateService { get; set; }

        [Dependency]
        public Func<IPublication> GetPublicationService { get; set; }

        [Dependency]
        public Func<IDmsRendition> GetDmsRenditionService { get; set; }

        /// <summary>
        /// The request's package, which the admin privilege check resolves its command from.
        /// </summary>
        public TemplateLogic(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
        }

        #region Master pages

        public async Task<List<MasterPageModel>> GetMasterPage()
        {
            return await Task.FromResult(MasterPages(GetMasterPageService().GetMasterPageList())
                                         .Select(m => new MasterPageModel(m)).ToList());
        }

        /// <summary>
        /// Same list without the documents, for pick lists.
        /// </summary>
        public async Task<List<MasterPageModel>> GetMasterPageWthoutRendition()
        {
            return await Task.FromResult(MasterPages(GetMasterPageService().GetMasterPageList())
                                         .Select(m => new MasterPageModel(m.ID, m.Name)).ToList());
        }

        /// <summary>
        /// The master page with this key, or null.
        /// </summary>
        public IMasterPage GetMasterPageId(long masterPageId)
        {
            return MasterPages(GetMasterPageService().GetMasterPageList(new[] { masterPageId })).FirstOrDefault();
        }

        public async Task<List<MasterPageModel>> AddMasterPageTemplates(AddTemplateModel[] templates, CancellationToken cancellationToken)
        {
            var result = new List<MasterPageModel>();
            foreach (var template in templates ?? new AddTemplateModel[0])
            {
                cancellationToken.ThrowIfCancellationRequested();
                var masterPage = GetMasterPageService().CreateMasterPage(ReadContent(template.FullPath, template.Driver, template.Volume, template.ObjectID, template.ContentType));
                result.Add(new MasterPageModel(masterPage));
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Replaces the document of the master page with the first given document.
        /// </summary>
        public async Task<MasterPageModel> EditMasterPageTemplate(EditTemplateModel[] templatePaths, CancellationToken cancellationToken, long key)
        {
            var template = FirstTemplate(templatePaths);
            var masterPage = GetMasterPageService().EditMasterPage(key, ReadContent(template.FullPath, template.Driver, template.Volume, template.ObjectID, template.ContentType));
            return await Task.FromResult(new MasterPageModel(masterPage));
        }

        /// <summary>
        /// Deletes the master pages; the publication being edited, if any, is passed so the
        /// service can keep its own use of them consistent.
        /// </summary>
        public async Task<bool> DeleteMasterPageTemplates(long publicationId, long[] templateKeys, CancellationToken cancellationToken)
        {
            IPublication currentPublication = publicationId > 0 ? GetPublicationService().Open(publicationId) : null;
            return await Task.FromResult(GetMasterPageService().DeleteMasterPages(currentPublication, templateKeys ?? new long[0]));
        }

        /// <summary>
        /// The publications that use any of the master pages, each listed once.
        /// </summary>
        public async Task<List<NameItemModel>> GetUsingPublicationsFromMasterPageTemplates(long[] templateKeys, CancellationToken cancellationToken)
        {
            var publications = MasterPages(GetMasterPageService().GetMasterPageList(templateKeys ?? new long[0]))
                .SelectMany(m => Publications(m.AllPublicationsUsingThisMaster()));
            return await Task.FromResult(Distinct(publications));
        }

        #endregion

        #region Table templates

        public async Task<List<NeeSTableTemplateModel>> GetTableTemplate()
        {
            return await Task.FromResult(GetTableTemplateService().GetTableTemplateList().OfType<ITableTemplate>()
                .OrderBy(t => t.Name)
                .Select(t => new NeeSTableTemplateModel(t.ID, t.Name) { ReferencePath = t.Document?.ReferencePath })
                .ToList());
        }

        /// <summary>
        /// The table template with this key, or null.
        /// </summary>
        public ITableTemplate GetTableTemplateById(long tableTemplateId)
        {
            return GetTableTemplateService().GetTableTemplateBykeys(new[] { tableTemplateId }).OfType<ITableTemplate>().FirstOrDefault();
        }

        /// <summary>
        /// existTable tells the service whether tables built from the template exist and must be
        /// kept.
        /// </summary>
        public async Task<bool> DeleteTableTemplate(long templateKey, bool existTable)
        {
            return await Task.FromResult(GetTableTemplateService().DeleteTableTemplate(templateKey, existTable));
        }

        /// <summary>
        /// Adds each document as a table template; a document that cannot be added is reported in
        /// the ErrorMsg of its entry and the others are still added.
        /// </summary>
        public async Task<List<NeeSTableTemplateModel>> AddTableTemplates(AddTemplateModel[] templates)
        {
            var result = new List<NeeSTableTemplateModel>();
            foreach (var template in templates ?? new AddTemplateModel[0])
            {
                try
                {
                    var tableTemplate = GetTableTemplateService().CreateTableTemplate(ReadContent(template.FullPath, template.Driver, template.Volume, template.ObjectID, template.ContentType));
                    result.Add(new NeeSTableTemplateModel(tableTemplate.ID, tableTemplate.Name) { ReferencePath = tableTemplate.Document?.ReferencePath });
                }
                catch (Exception ex)
                {
                    Log.Error("AddTableTemplates throw error: ", ex);
                    result.Add(new NeeSTableTemplateModel { Name = template.FullPath ?? template.ObjectID, ErrorMsg = ex.Message });
                }
            }

            return await Task.FromResult(result);
        }

        public async Task<NeeSTableTemplateModel> EditTableTemplate(EditTemplateModel[] templatePaths, CancellationToken cancellationToken, long key)
        {
            var template = FirstTemplate(templatePaths);
            var tableTemplate = GetTableTemplateService().EditTable(key, ReadContent(template.FullPath, template.Driver, template.Volume, template.ObjectID, template.ContentType));
            return await Task.FromResult(new NeeSTableTemplateModel(tableTemplate.ID, tableTemplate.Name) { ReferencePath = tableTemplate.Document?.ReferencePath });
        }

        public async Task<List<NameItemModel>> GetAllPublicationsUsingTOCTableTmp(long tableId, CancellationToken cancellationToken)
        {
            return await Task.FromResult(Distinct(Publications(GetTableTemplateService().GetAllPublicationsUsingTOCTableTmp(tableId))));
        }

        #endregion

        #region Tab templates

        public async Task<List<NeeSTabTemplateModel>> GetTabTemplates(CancellationToken cancellationToken)
        {
            return await Task.FromResult(GetTabTemplateService().GetTabTemplateList().OfType<ITabTemplate>()
                .OrderBy(t => t.Name)
                .Select(t => new NeeSTabTemplateModel(t.ID, t.Name) { Size = t.Size, ReferencePath = t.Document?.ReferencePath })
                .ToList());
        }

        /// <summary>
        /// Adds each document as a tab template; a failure is reported in the ErrorMsg of its
        /// entry.
        /// </summary>
        public async Task<List<NeeSTabTemplateModel>> AddTabTemplates(AddTemplateModel[] templates, CancellationToken cancellationToken)
        {
            var result = new List<NeeSTabTemplateModel>();
            foreach (var template in templates ?? new AddTemplateModel[0])
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // A tab template is named after its document, as when its document is
                    // replaced.
                    var content = ReadContent(template.FullPath, template.Driver, template.Volume, template.ObjectID, template.ContentType);
                    ITabTemplate tabTemplate = GetTabTemplateService();
                    tabTemplate.Name = content.DmsFile.Name;
                    tabTemplate.Document = GetDmsRenditionService().GetByDmsContent(content);
                    tabTemplate.InsertDb();
                    result.Add(new NeeSTabTemplateModel(tabTemplate.ID, tabTemplate.Name) { Size = tabTemplate.Size, ReferencePath = tabTemplate.Document?.ReferencePath });
                }
                catch (Exception ex)
                {
                    Log.Error("AddTabTemplates throw error: ", ex);
                    result.Add(new NeeSTabTemplateModel { Name = template.FullPath ?? template.ObjectID, ErrorMsg = ex.Message });
                }
            }

            return await Task.FromResult(result);
        }

        public async Task<NeeSTabTemplateModel> EditTabTemplate(long key, EditTemplateModel[] templatePaths, CancellationToken cancellationToken)
        {
            var template = FirstTemplate(templatePaths);
            var tabTemplate = GetTabTemplateService().EditTabTemplate(key, ReadContent(template.FullPath, template.Driver, template.Volume, template.ObjectID, template.ContentType));
            return await Task.FromResult(new NeeSTabTemplateModel(tabTemplate.ID, tabTemplate.Name) { Size = tabTemplate.Size, ReferencePath = tabTemplate.Document?.ReferencePath });
        }

        public async Task<bool> DeleteTabTemplate(long tabId, CancellationToken cancellationToken)
        {
            return await Task.FromResult(GetTabTemplateService().DeleteTabTemplate(tabId));
        }

        public async Task<List<NameItemModel>> GetAllPublicationsUsingTab(long tabId, CancellationToken cancellationToken)
        {
            return await Task.FromResult(Distinct(Publications(GetTabTemplateService().AllPublicationsUsingTab(tabId))));
        }

        #endregion

        #region Publication templates

        public async Task<List<NameItemModel>> GetPubTemplates(CancellationToken cancellationToken)
        {
            var templates = Publications(GetPublicationService().GetTemplates(false)).OrderBy(p => p.Name);
            return await Task.FromResult(templates.Select(p => new NameItemModel(p.ID, p.Name)).ToList());
        }

        /// <summary>
        /// True when a publication template of this name already exists.
        /// </summary>
        public async Task<bool> CheckTemplateNameDuplication(string templateName, CancellationToken cancellationToken)
        {
            return await Task.FromResult(GetPublicationService().TemplateExists(templateName));
        }

        /// <summary>
        /// Deletes the publication only when it is a template.
        /// </summary>
        public async Task<bool> DeletePubTemplate(long key, CancellationToken cancellationToken)
        {
            var publicationService = GetPublicationService();
            return await Task.FromResult(publicationService.IsPublicationTemplate(key) && publicationService.DeletePubication(key));
        }

        /// <summary>
        /// Renames a publication template; an empty name, or one another template has, is refused.
        /// </summary>
        public async Task<bool> UpdatePubTemplateName(PublicationModel publication, CancellationToken cancellationToken)
        {
            var publicationService = GetPublicationService();
            if (publication == null || string.IsNullOrWhiteSpace(publication.Name)
                || !publicationService.IsPublicationTemplate(publication.ID)
                || publicationService.TemplateExists(publication.Name))
            {
                return await Task.FromResult(false);
            }

            return await Task.FromResult(publicationService.UpdatePublicationName(publication.ID, publication.Name));
        }

        #endregion

        /// <summary>
        /// A document given by full path is looked up in the DMS volume that path lies in;
        /// otherwise by its DMS, volume and object id.
        /// </summary>
        private DmsContent ReadContent(string fullPath, string driver, string volume, string objectId, string contentType)
        {
            var dmsManager = ServiceHelper.DmsManager;
            string relativePath = null;
            DmsVolume dmsVolume = string.IsNullOrEmpty(fullPath)
                ? dmsManager.GetVolume(dmsManager.GetDriverServiceEndpoint(driver), volume)
                : dmsManager.GetDmsVolumeFromFullPath(fullPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar), out relativePath);
            if (dmsVolume == null || !dmsManager.LoginProcedure(dmsVolume, null))
            {
                throw new InvalidOperationException($"The DMS volume of the template document {fullPath ?? objectId} cannot be opened.");
            }

            DmsFile dmsFile;
            using (var repository = ServiceHelper.GetDmsMetaRepository())
            {
                dmsFile = string.IsNullOrEmpty(fullPath)
                    ? repository.VolumeGetDmsObjectFromID(dmsVolume, objectId) as DmsFile
                    : repository.VolumeGetDmsFileFromPath(dmsVolume, relativePath, Path.GetExtension(fullPath).TrimStart('.'));
            }

            if (dmsFile == null)
            {
                throw new InvalidOperationException($"The template document {fullPath ?? objectId} is not found.");
            }

            return new DmsContent(dmsFile, string.IsNullOrEmpty(contentType) ? dmsFile.ContentType : contentType);
        }

        private static EditTemplateModel FirstTemplate(EditTemplateModel[] templatePaths)
        {
            return templatePaths?.FirstOrDefault() ?? throw new ArgumentException("No template document is given.", nameof(templatePaths));
        }

        private static IEnumerable<IMasterPage> MasterPages(CollectionBase masterPages)
        {
            return masterPages?.OfType<IMasterPage>().OrderBy(m => m.Name) ?? Enumerable.Empty<IMasterPage>();
        }

        private static IEnumerable<IPublication> Publications(CollectionBase publications)
        {
            return publications?.OfType<IPublication>() ?? Enumerable.Empty<IPublication>();
        }

        private static List<NameItemModel> Distinct(IEnumerable<IPublication> publications)
        {
            return publications.GroupBy(p => (p.ID, p.Name)).Select(g => new NameItemModel(g.Key.ID, g.Key.Name)).OrderBy(p => p.Name).ToList();
        }
    }
}
