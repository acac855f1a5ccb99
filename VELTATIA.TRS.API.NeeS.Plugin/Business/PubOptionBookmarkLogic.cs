using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class PubOptionBookmarkLogic : BaseNeeSLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly Dictionary<int, string> VLMData = new Dictionary<int, string>() { { 2, "VLM Bookmarks only" }, { 3, "VLM Bookmarks if present" }, { 4, "Acrobat Bookmarks only" } };
        private IPublishHelper _publishHelper;

        [Dependency]
        public Func<IPublishHelper> GetPublishHelperService { get; set; }
        
        protected IPublishHelper PublishHelperService
        {
            get
            {
                if (_publishHelper == null && GetPublishHelperService != null)
                {
                    _publishHelper = GetPublishHelperService.Invoke();
                }

                return _publishHelper;
            }
        }

        public PubOptionBookmarkLogic()
        {
        }

        public async Task<PubOptionBookmarkModel> GetBookmarkData(IPublication publication)
        {
            PubOptionBookmarkModel data = await InitializeBookmarkData(publication);

            return await Task.FromResult(data);
        }

        public async Task<PubOptionBookmarkModel> InitializeBookmarkData(IPublication publication)
        {
            BookmarkType bookmarkType = publication.PubOptions.BookmarkType == BookmarkType.Combined ? BookmarkType.AcrobatOrTrs : publication.PubOptions.BookmarkType;
            bool addRootBookmark = publication.PubOptions.AddRootBookmark;
            string placeHolder = publication.PubOptions.PlaceHolderBookmarkText;
            bool collapse = publication.PubOptions.CollapseBookmarksOnOutput > 0;
            int collapseVal = publication.PubOptions.CollapseBookmarksOnOutput;
            bool usePubStructForBookmarks = publication.IsHybrid ? false : publication.PubOptions.UsePubStructForBookmarks;
            bool mantainOnlyBookmarksWithinSplit = publication.PubOptions.MaintainOnlyBookmarksWithinSplit;
            string docBookmarkFormat = publication.PubOptions.DocBookmarkFormat;
            string formatNodeName = PublishHelperService.FormatNodeTitle;

            return await Task.FromResult(new PubOptionBookmarkModel(bookmarkType, addRootBookmark, placeHolder, collapse, collapseVal, usePubStructForBookmarks, mantainOnlyBookmarksWithinSplit, docBookmarkFormat, formatNodeName));
        }

        public async Task<List<NameItemModel>> GetVLMList()
        {
            List<NameItemModel> listVLM = new List<NameItemModel>();
            NameItemModel item;

            foreach (var data in VLMData)
            {
                item = new NameItemModel(data.Key, data.Value);
                listVLM.Add(item);
            }

            return await Task.FromResult(listVLM);
        }

        public void SaveBookmark(ref IPublication publication, PubOptionBookmarkModel bookmarkModel)
        {
            try
            {
                switch (bookmarkModel.BookmarkType)
                {
                    case BookmarkType.TrsOnly:
                        publication.PubOptions.BookmarkType = BookmarkType.TrsOnly;
                        break;
                    case BookmarkType.AcrobatOrTrs:
                        publication.PubOptions.BookmarkType = BookmarkType.AcrobatOrTrs;
                        break;
                    case BookmarkType.AcrobatOnly:
                    default:
                        publication.PubOptions.BookmarkType = BookmarkType.AcrobatOnly;
                        break;
                }

                publication.PubOptions.AddRootBookmark = bookmarkModel.AddRootBookmark;
                publication.PubOptions.PlaceHolderBookmarkText = bookmarkModel.Placeholder;
                publication.PubOptions.CollapseBookmarksOnOutput = bookmarkModel.CollapseBookmark ? Convert.ToInt32(bookmarkModel.CollapseLevel) : -1;
                publication.PubOptions.UsePubStructForBookmarks = bookmarkModel.UsePubStructForBookmarks;
                publication.PubOptions.DocBookmarkFormat = bookmarkModel.DocBookmarkFormat;
                publication.PubOptions.MaintainOnlyBookmarksWithinSplit = bookmarkModel.MaintainOnlyBookmarksWithinSplit;
            }
            catch (Exception ex)
            {
                Log.Error("SaveBookmark throw error: ", ex);
                throw;
            }
        }
    }
}
