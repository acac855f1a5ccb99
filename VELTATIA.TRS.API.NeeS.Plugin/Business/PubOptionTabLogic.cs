/*
 * Maps a publication's tab settings to and from PubOptionTabModel. InitializeTab, reached through
 * GetTabData, reads the publication's tab, the master pages from TemplateLogic and the template
 * list from GetTabTemplates, and turns any stored ID that is not offered into 0. SaveTab goes the
 * other way: it creates, deletes or updates the publication's tab from the model and writes it
 * with InsertDb, DeleteDb or UpdateDb. Services come from injected factories and are cached per
 * instance on first use.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class PubOptionTabLogic : BaseNeeSLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ITabTemplate _tabTemplate;
        private IPublishHelper _publishHelper;
        private ITab _tab;
        private TemplateLogic _template;

        /// <summary>
        /// Each factory below backs a protected property that resolves its service on first use and
        /// keeps it in the matching field, so later reads reuse that one instance.
        /// </summary>
        [Dependency]
        public Func<ITabTemplate> GetTabTemplateService { get; set; }
        protected ITabTemplate TabTemplateService
        {
            get
            {
                if (_tabTemplate == null && GetPublishHelperLogic != null)
                {
                    _tabTemplate = GetTabTemplateService();
                }
                return _tabTemplate;
            }
        }

        [Dependency]
        public Func<IPublishHelper> GetPublishHelperLogic { get; set; }
        protected IPublishHelper PublishHelperService
        {
            get
            {
                if (_publishHelper == null && GetPublishHelperLogic != null)
                {
                    _publishHelper = GetPublishHelperLogic();
                }
                return _publishHelper;
            }
        }

        [Dependency]
        public Func<ITab> GetTabService { get; set; }
        protected ITab TabService
        {
            get
            {
                if (_tab == null && GetTabService != null)
                {
                    _tab = GetTabService();
                }
                return _tab;
            }
        }

        [Dependency]
        public Func<TemplateLogic> GetTemplateService { get; set; }
        protected TemplateLogic TemplateService
        {
            get
            {
                if (_template == null && GetTemplateService != null)
                {
                    _template = GetTemplateService();
                }
                return _template;
            }
        }
        /// <summary>
        /// Awaits InitializeTab and rewraps its result in a completed task; it adds no logic of its
        /// own.
        /// </summary>
        public async Task<PubOptionTabModel> GetTabData(IPublication publication)
        {

            return await Task.FromResult(await InitializeTab(publication));
        }
        /// <summary>
        /// The list always starts with a "&lt;None&gt;" entry of ID 0, which InitializeTab and
        /// SaveTab treat as no template; stored templates follow in the order the collection's Sort
        /// leaves them, and only "&lt;None&gt;" is returned when the service's list is not a
        /// TabTemplateCollection.
        /// </summary>
        public async Task<List<TabTemplateModel>> GetTabTemplates()
        {
            var listTemplate = new List<TabTemplateModel>();
            TabTemplateCollection normalList = TabTemplateService.GetTabTemplateList() as TabTemplateCollection;
            TabTemplateModel tempModel = new TabTemplateModel(0, "<None>");
            listTemplate.Add(tempModel);
            if (normalList != null)
            {
                normalList.Sort();
                foreach (ITabTemplate temp in normalList)
                {
                    tempModel = new TabTemplateModel(temp.ID, temp.Name);
                    listTemplate.Add(tempModel);
                }
            }
            return await Task.FromResult(listTemplate);
        }

        public async Task<PubOptionTabModel> InitializeTab(IPublication publication)
        {
            // With no tab, the model gets FormatNodeTitle as both its tab format and its node
            // title, IDs 0 and no print label.
            if (publication.Tab == null)
            {
                return await Task.FromResult(new PubOptionTabModel(
               PublishHelperService.FormatNodeTitle, PublishHelperService.FormatNodeTitle, 0, 0, false));
            }
            // master pages
            var masterPages = await TemplateService.GetMasterPage();
            // template tab
            var listTemplate = await GetTabTemplates();
            // init when it null
            if (publication.Tab.MasterPage == null)
                publication.Tab.MasterPage = new MasterPage { ID = 0 };
            // Like the master page above, a missing template is replaced on the publication's own
            // tab by a placeholder with ID 0, so the caller's object is changed even though
            // nothing is saved.
            if (publication.Tab.TabTemplate == null)
                publication.Tab.TabTemplate = new TabTemplate { ID = 0 };

            // A master page that is not offered falls back to 0; e.g. a stored master page 9 with
            // offered IDs 1 and 4 gives 0.
            long masterPageID = masterPages.Any(a => a.ID.Equals(publication.Tab.MasterPage.ID)) ?
                                   publication.Tab.MasterPage.ID : 0;

            // The list holds "<None>", so a placeholder ID 0 matches it; a stored ID 7 with
            // offered IDs 0, 3 and 5 also gives 0.
            long templateID = listTemplate.Any(a => a.ID.Equals(publication.Tab.TabTemplate.ID)) ?
                                    publication.Tab.TabTemplate.ID : 0;

            PubOptionTabModel tabModel = new(publication.PubOptions.TabFormat,
               PublishHelperService.FormatNodeTitle, masterPageID, templateID, publication.Tab.IsFaceOut);

            return await Task.FromResult(tabModel);
        }

        /// <summary>
        /// The ref parameter is never reassigned; only members of the publication change. A
        /// template ID of 0 means no tab.
        /// </summary>
        public void SaveTab(ref IPublication publication, PubOptionTabModel tableModel)
        {
            if (publication.Tab == null)
            {
                // Without an existing tab, a model with template 0 changes nothing, not even the
                // tab format.
                if (tableModel.TabTemplateID > 0)
                {
                    // create new
                    publication.Tab = CreateTab(tableModel);
                    publication.Tab.InsertDb();
                    // save tab format
                    if (publication.PubOptions != null)
                    {
                        publication.PubOptions.TabFormat = tableModel.TabFormat;
                    }
                }
            }
            else
            {
                // Choosing "<None>" deletes the stored tab and detaches it, skipping every other
                // change in the model.
                if (tableModel.TabTemplateID == 0)
                {
                    publication.Tab.DeleteDb();
                    publication.Tab = null;
                    return;
                }
                // Set by each step that finds a difference, so UpdateDb runs once and only when
                // something changed; a tab format change alone also triggers it.
                bool NeedSave = false;

                if (publication.PubOptions.TabFormat != tableModel.TabFormat)
                {
                    publication.PubOptions.TabFormat = tableModel.TabFormat;
                    NeedSave = true;
                }

                if (publication.Tab.IsFaceOut != tableModel.PrintLabel)
                {
                    publication.Tab.IsFaceOut = tableModel.PrintLabel;
                    NeedSave = true;
                }

                // A null result clears the tab's master page, while a found page replaces it only
                // when its ID differs.
                IMasterPage masterPage = TemplateService.GetMasterPageId(tableModel.MasterPageID);
                if (publication.Tab.MasterPage == null)
                {
                    if (masterPage != null)
                    {
                        publication.Tab.MasterPage = masterPage;
                        NeedSave = true;
                    }
                }
                else if (masterPage == null)
                {
                    publication.Tab.MasterPage = null;
                    NeedSave = true;
                }
                else
                {
                    if (publication.Tab.MasterPage.ID != masterPage.ID)
                    {
                        publication.Tab.MasterPage = masterPage;
                        NeedSave = true;
                    }
                }

                ITabTemplate tabTemplate = GetTemplateByID(tableModel.TabTemplateID);
                if (publication.Tab.TabTemplate.ID != tabTemplate.ID)
                {
                    publication.Tab.TabTemplate = tabTemplate;
                    NeedSave = true;
                }

                if (NeedSave)
                {
                    publication.Tab.UpdateDb();
                }
            }
        }

        /// <summary>
        /// Asks the factory on every call instead of using the cached TabService; the caller
        /// inserts the returned tab.
        /// </summary>
        public ITab CreateTab(PubOptionTabModel tableModel)
        {
            ITab tab = GetTabService();
            tab.MasterPage = TemplateService.GetMasterPageId(tableModel.MasterPageID);
            tab.TabTemplate = GetTemplateByID(tableModel.TabTemplateID);
            tab.IsFaceOut = tableModel.PrintLabel;

            return tab;
        }
        /// <summary>
        /// Returns the first template whose ID equals the given one, or null when none matches.
        /// </summary>
        public ITabTemplate GetTemplateByID(long templateID)
        {
            return (TabTemplateService.GetTabTemplateList() as TabTemplateCollection).OfType<ITabTemplate>()
                .Where(x => x.ID.Equals(templateID)).FirstOrDefault();
        }
    }
}
