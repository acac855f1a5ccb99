/*
 * Manages publication templates of the master-page type. It lists them with their DMS renditions,
 * finds publications that use one, creates one from DMS content, edits it, and deletes pages while
 * detaching them from a publication. Lists are built from repository DataSets. Each template row
 * is loaded into a fresh IMasterPage from the injected factory and paired with its rendition row
 * from a second table in the same DataSet. DBPubTemplateRepository, GetDmsRendition and
 * GetPublicationService are inherited from PubTemplate, and the remaining dependencies arrive
 * through Unity injection.
 */
using System;
using System.Collections;
using System.Data;

using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

using Unity;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// 这是一个摸板页类
    /// 方法：
    /// IsMasterUsed（）去检查是否摸板被出版物使用
    /// GetMasterPageList（）得到所有母版是从数据库中
    /// GetMasterPageList（长[]键）获取母版按键
    /// AllPublicationsUsingThisMaster（）获取出版物使用摸板
    /// CreateMasterPage（DmsContent sourceContent）插入摸板
    /// DeleteMasterPages（IPublication currentPub，长[]键）删除摸板在pubTemplate
    /// </summary>
    public class MasterPage : PubTemplate, IMasterPage
    {
        /// <summary>
        /// Cached repository, filled on first use by the DBPublicationRepository getter.
        /// </summary>
        private IDBPublicationRepository _dbPublicationRepository;

        /// <summary>
        /// The constructor Unity uses; Initialize sets the template type afterwards.
        /// </summary>
        [InjectionConstructor]
        public MasterPage()
        { }

        /// <summary>
        /// Sets only Name and does not call Initialize itself.
        /// </summary>
        public MasterPage(string name)
        {
            Name = name;
        }

        [InjectionMethod]
        public void Initialize()
        {
            // Stores the master-page enum value as a long in DataModel.Type, so the data model
            // carries the same template type that the Type override reports.
            DataModel.Type = Convert.ToInt64(TemplateType.MasterPage);
        }

        [Dependency]
		public Func<IDBPublicationRepository> GetDBPublicationRepository { get; set; }

		protected IDBPublicationRepository DBPublicationRepository
		{
			get
			{
				// Created lazily on first use. If no factory was injected, the getter keeps
				// returning null, and callers such as IsMasterUsed receive that null.
				if (_dbPublicationRepository == null && GetDBPublicationRepository != null)
				{
					_dbPublicationRepository = GetDBPublicationRepository();
				}
				return _dbPublicationRepository;
			}
		}

        /// <summary>
        /// MasterPage类型
        /// </summary>
        [Dependency]
        public Func<IMasterPage> GetMasterPageService { get; set; }

        /// <summary>
        /// Factory that takes a name; CreateMasterPage passes it the DMS file name.
        /// </summary>
        [Dependency]
        public Func<string, IMasterPage> GetMasterPageWith1Param { get; set; }

        public override TemplateType Type => TemplateType.MasterPage;

        /// <summary>
        /// 去检查是否摸板被出版物使用
        /// </summary>
        public bool IsMasterUsed()
        {
            bool isMasterUsed = false;

            // Queries by this page's ID; the page counts as used when the first table of the
            // result has at least one row.
            var pubDataSet = DBPublicationRepository.GetAllPublicationsUsingMasterPage(ID);
            if (pubDataSet.Tables[0].Rows.Count > 0)
            {
                isMasterUsed = true;
            }
            return isMasterUsed;
        }

        /// <summary>
        /// 该方法去检索所有摸板配置
        /// </summary>
        /// <returns></returns>
        public System.Collections.CollectionBase GetMasterPageList()
        {
            // When the query yields no template rows, the empty collection is returned rather than
            // null.
            MasterPageCollection masterPageList = new MasterPageCollection();

            // One DataSet holds template rows in table 0 and rendition rows in the table named
            // velvovo_dmsrendition; the loop joins them on DmsRenditionKey.
            var pubTemplateDataSet = DBPubTemplateRepository.GetRelatedDmsRenditionsOfTemplatesByTemplateType((long)TemplateType.MasterPage);
            if (pubTemplateDataSet.Tables[0].Rows.Count == 0)
            {
                return masterPageList;
            }

            foreach (DataRow row in pubTemplateDataSet.Tables[0].Rows)
            {
                // Each row gets a new object from the injected factory, so the list entries are
                // separate from this instance.
                IMasterPage mp = GetMasterPageService();
                mp.Data2Object(row);

                // Example: a row with DmsRenditionKey 37 builds the filter "DmsRenditionKey=37",
                // and the first rendition row it selects becomes that page's Document.
                string key = Convert.ToString(row["DmsRenditionKey"]);
                IDmsRendition dmsRend = GetDmsRendition();
                // Each template row needs a matching row in the velvovo_dmsrendition table. Without
                // one, indexing [0] throws. The filter is built by concatenation, so the key must
                // be numeric text.
                DataRow renditionRow = pubTemplateDataSet.Tables["velvovo_dmsrendition"].Select("DmsRenditionKey=" + key)[0];
                dmsRend.Data2Object(renditionRow);
                mp.Document = dmsRend;

                masterPageList.Add(mp);
            }

            return masterPageList;
        }

        /// <summary>
        /// 该方法去检索配置基于Key 的摸板
        /// </summary>
        /// <param name="keys">pubTemplate表中的密钥</param>
        /// <returns></returns>
        public System.Collections.CollectionBase GetMasterPageList(long[] keys)
        {
            MasterPageCollection masterPageList = new MasterPageCollection();

            // Pairs rows the same way as the parameterless overload, but only for the given
            // template keys of the master-page type.
            var pubTemplateDataSet = DBPubTemplateRepository.GetTemplateAndRenditionByIds(keys, (long)TemplateType.MasterPage);
            if (pubTemplateDataSet.Tables[0].Rows.Count == 0)
            {
                return masterPageList;
            }

            foreach (DataRow row in pubTemplateDataSet.Tables[0].Rows)
            {
                IMasterPage mp = GetMasterPageService();
                mp.Data2Object(row);

                string key = Convert.ToString(row["DmsRenditionKey"]);
                IDmsRendition dmsRend = GetDmsRendition();
                DataRow renditionRow = pubTemplateDataSet.Tables["velvovo_dmsrendition"].Select("DmsRenditionKey=" + key)[0];
                dmsRend.Data2Object(renditionRow);
                mp.Document = dmsRend;

                masterPageList.Add(mp);
            }

            return masterPageList;
        }

        /// <summary>
        /// 检索所有使用摸板出版物
        /// </summary>
        /// <returns>出版物列表</returns>
        public System.Collections.CollectionBase AllPublicationsUsingThisMaster()
        {
            // Unlike IsMasterUsed, turns every row of the first table into an IPublication from
            // the factory.
            var pubDataSet = DBPublicationRepository.GetAllPublicationsUsingMasterPage(ID);
            PublicationCollection pubList = new PublicationCollection();
            foreach (DataRow row in pubDataSet.Tables[0].Rows)
            {
                IPublication pub = GetPublicationService();
                pub.Data2Object(row);
                pubList.Add(pub);
            }
            return pubList;
        }

        /// <summary>
        /// 得到摸板
        /// </summary>
        public DataSet GetPubTemplate()
        {
            // Returns the raw DataSet from the same query GetMasterPageList() uses, without
            // building any objects.
            return DBPubTemplateRepository.GetRelatedDmsRenditionsOfTemplatesByTemplateType((long)TemplateType.MasterPage);
        }

        /// <summary>
        /// Resolves the rendition for the DMS content, creates a page named after the DMS file,
        /// attaches the rendition and inserts the page. sourceContent and its DmsFile must be
        /// non-null.
        /// </summary>
        public IMasterPage CreateMasterPage(DmsContent sourceContent)
        {
            var dmsRend = GetDmsRendition().GetByDmsContent(sourceContent);
            IMasterPage mp = GetMasterPageWith1Param(sourceContent.DmsFile.Name);
            mp.Document = dmsRend;
            mp.InsertDb();

            return mp;
        }

        /// <summary>
        /// Deletes the master pages matching keys, then clears every reference the given
        /// publication holds to them and saves each changed part. It returns true when done, and
        /// any exception reaches the caller.
        /// </summary>
        public bool DeleteMasterPages(IPublication currentPub, long[] keys)
        {
            try
            {
                // Loads the pages before deleting them so their IDs are still known; the matching
                // below compares IDs, not objects.
                MasterPageCollection masterPageList = GetMasterPageList(keys) as MasterPageCollection;
                IList<long> masterPageIds = new List<long>();
                foreach (IMasterPage mp in masterPageList)
                {
                    masterPageIds.Add(mp.ID);
                    // Each page's row is deleted before any publication reference to it is
                    // cleared.
                    mp.DeleteDb();
                }

                // With a null publication, only the deletion takes place.
                if (currentPub != null)
                {
                    // Set whenever a reference is cleared, so the publication itself is saved once
                    // at the end instead of once per match.
                    bool updateCurrentPub = false;

                    // Checks the master pages of the publication, its Tab, its CoverPage and its
                    // DefaultNodeCoverPage against each deleted ID. A cleared sub-part is saved at
                    // once, while the publication's own field waits for the final UpdateDb.
                    foreach (long masterPageID in masterPageIds)
                    {
                        // Publication MasterPage
                        if (currentPub.MasterPage != null && currentPub.MasterPage.ID == masterPageID)
                        { 
                            // 清除 publication MasterPage
                            currentPub.MasterPage = null;
                            updateCurrentPub = true;
                        }

                        // Publication Tab MasterPage
                        if (currentPub.Tab != null && currentPub.Tab.MasterPage != null && currentPub.Tab.MasterPage.ID == masterPageID)
                        { 
                            // 清除 publication Tab MasterPage
                            currentPub.Tab.MasterPage = null;
                            currentPub.Tab.UpdateDb();
                            updateCurrentPub = true;
                        }

                        // Publication Cover MasterPage
                        if (currentPub.CoverPage != null && currentPub.CoverPage.MasterPage != null && currentPub.CoverPage.MasterPage.ID == masterPageID)
                        { 
                            // 清除 publication Cover MasterPage
                            currentPub.CoverPage.MasterPage = null;
                            currentPub.CoverPage.UpdateDb();
                            updateCurrentPub = true;
                        }

                        if (currentPub.DefaultNodeCoverPage != null && currentPub.DefaultNodeCoverPage.MasterPage != null && currentPub.DefaultNodeCoverPage.MasterPage.ID == masterPageID)
                        {
                            // 清除 publication DefaultNodeCoverPage MasterPage
                            currentPub.DefaultNodeCoverPage.MasterPage = null;
                            currentPub.DefaultNodeCoverPage.UpdateDb();
                            updateCurrentPub = true;
                        }
                    }

                    // Toc MasterPage
                    foreach (ITable toc in currentPub.Tables)
                    {
                        // 如果publication 的TOC MasterPage被删除, 则设置为null并更新toc
                        if (toc.MasterPage != null)
                        {
                            // Each table of contents is compared against every deleted ID until
                            // one matches.
                            foreach (long masterPageID in masterPageIds)
                            {
                                if (toc.MasterPage.ID == masterPageID)
                                {
                                    toc.MasterPage = null;
                                    toc.UpdateDb();
                                    updateCurrentPub = true;
                                    // Leaving the loop matters because toc.MasterPage is now null,
                                    // and comparing its ID against the next ID would dereference
                                    // null.
                                    break;
                                }
                            }
                        }
                    }

                    // 更新Publication
                    if (updateCurrentPub)
                    {
                        // This single save covers the publication's own MasterPage field, which is
                        // cleared without an UpdateDb of its own.
                        currentPub.UpdateDb();
                        masterPageIds.Clear();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Explicit interface member, so it can be called only through an IMasterPage reference. It
        /// finds the page with the key among all master pages, renames it after the new DMS file,
        /// attaches that file's rendition and saves the page.
        /// </summary>
        IMasterPage IMasterPage.EditMasterPage(long key, DmsContent sourceContent)
        {
            IMasterPage mp = GetMasterPageService();

            // MasterPage collection列表
            MasterPageCollection masterPageList = (MasterPageCollection)(mp.GetMasterPageList());
            // If no listed page has the key, mp remains the fresh instance from the factory, and
            // that object is the one renamed and updated.
            for (int i = 0; i < masterPageList.Count; i++)
            {
                if (masterPageList[i].ID == key)
                {
                    mp = masterPageList[i];
                    break;
                }
            }

            // 编辑DmsRendition和DmsObjectInfo。
            var dmsRend = GetDmsRendition().GetByDmsContent(sourceContent);
            // The name follows the new file, the same naming rule CreateMasterPage uses.
            mp.Name = sourceContent.DmsFile.Name;
            mp.Document = dmsRend;

            // 更新DB
            mp.UpdateDb();

            // 返回MasterPage
            return mp;
        }
    }
}
