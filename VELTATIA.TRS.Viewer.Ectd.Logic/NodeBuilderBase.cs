/*
 * Builds sort keys for dossier tree nodes and loads dossier entities with the current user's
 * module privileges applied. GetOrderString tries four rules in turn: a subclass metadata key, a
 * fixed key for non-M1 metadata folders, a table lookup on the leading section number, and finally
 * a zero-padded section number. The three GetDossierEntityWithPriviledge overloads share one flow:
 * check a per-instance dictionary, then the shared "DossierManager" cache, then the business
 * layer. Each result has its privileges applied by a region and type specific manager and is then
 * stored in both caches. Services are resolved from the DI container on every call, with the user
 * given to the constructor passed along.
 */
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using ModuleType = VELTATIA.TRS.Viewer.Ectd.Entity.ModuleType;

namespace VELTATIA.TRS.Viewer.Ectd.Logic
{
    /// <summary>
    /// Base node builder
    /// </summary>
    public class NodeBuilderBase
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected ILog Log
        {
            get { return _log; }
        }

        TrsVwrUser _currentUser;

        /// <summary>
        /// Fixed sort keys for headings whose first word is one of these section numbers, e.g.
        /// "2.3.P Drug Product" sorts as "03" instead of by its padded number.
        /// </summary>
        private Dictionary<string, string> _nodeNameSortOrder = new Dictionary<string, string>
                                                                    {
                                                                        {"2.2", "00"},
                                                                        {"2.3", "01"},
                                                                        {"2.3.S", "02"},
                                                                        {"2.3.P", "03"},
                                                                        {"2.3.A", "04"},
                                                                        {"2.3.R", "05"},
                                                                        {"3.2.S", "01"},
                                                                        {"3.2.P", "02"},
                                                                        {"3.2.A", "03"},
                                                                        {"3.2.R", "04"}
                                                                    };

        /// <summary>
        /// Per-instance cache that lives as long as this builder and is checked before the shared
        /// cache; its keys carry the overload's prefix, the dossier identifier and the sequence
        /// key.
        /// </summary>
        private Dictionary<string, EctdApplication> dossierDic = new Dictionary<string, EctdApplication>();

        public NodeBuilderBase(TrsVwrUser currentUser)
        {
            _currentUser = currentUser;
        }

        private ICacheFactory GetCacheFactory()
        {
            return DIContainerAccess.Instance.Resolve<ICacheFactory>(null);
        }

        /// <summary>
        /// The flag is passed as the only constructor argument of the resolved data access object;
        /// the manager returned by GetDossierManagerBusiness is built on top of it.
        /// </summary>
        protected IDossierDBAccess GetDossierDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                var listPara = new List<object> { true };
                return DIContainerAccess.Instance.Resolve<IDossierDBAccess>(listPara);
            }
            else
                return DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { false });
        }

        protected IDossierManagerBusiness GetDossierManagerBusiness(bool isTransaction = false)
        {
            var listPara = new List<object> { GetDossierDBAccess(isTransaction), _currentUser };
            return DIContainerAccess.Instance.Resolve<IDossierManagerBusiness>(listPara);
        }

        /// <summary>
        /// The empty default makes GetOrderString fall through to its other rules; subclasses
        /// override this to supply a metadata-based key.
        /// </summary>
        public virtual string GetMetadataSortString(string description, IContent content)
        {
            return "";
        }

        /// <summary>
        /// Get sort string for content
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public virtual string GetOrderString(string description, IContent content)
        {
            string sortString = GetMetadataSortString(description, content);
            if (!string.IsNullOrEmpty(sortString)) return sortString;

            // Metadata folders outside module M1 all get the same key, whatever their title, so
            // they sort together.
            if (content is MetadataFolder)
            {
                MetadataFolder metadata = (MetadataFolder)content;
                if (metadata.Module != ModuleType.M1.ToString())
                    return "ich_metadata";
            }

            // Only the text before the first space is looked up, e.g. "3.2.S Drug Substance" gives
            // "3.2.S" and the key "01".
            string nodeName = description.Split(new char[] { ' ' })[0];
            if (!string.IsNullOrEmpty(nodeName) && _nodeNameSortOrder.ContainsKey(nodeName))
            {
                return _nodeNameSortOrder[nodeName];
            }

            // With no content the description itself is parsed as the section number.
            string contentTitle = (null == content) ? description : content.Title;
            sortString = GetOrderStringFromSectionNumber(contentTitle);
            return sortString;
        }

        /// <summary>
        /// Any module name other than M1 to M5, including null, which matches no case, is allowed.
        /// </summary>
        public bool CanAccessModule(Submission submission, string module)
        {
            switch (module)
            {
                case "M1":
                    return submission.ModulePrivilege.M1;
                case "M2":
                    return submission.ModulePrivilege.M2;
                case "M3":
                    return submission.ModulePrivilege.M3;
                case "M4":
                    return submission.ModulePrivilege.M4;
                case "M5":
                    return submission.ModulePrivilege.M5;
            }

            return true;
        }

        /// <summary>
        /// Loads an archived dossier by name, with the submission range folded into the cache key.
        /// </summary>
        public EctdApplication GetDossierEntityWithPriviledge(VELTATIA.TRS.Viewer.Entity.DossierView.ArchiveRepository repository, string dossierName, string[] submissions = null)
        {
            try
            {
                // Results for different submission ranges of the same dossier are cached under
                // separate keys.
                var tempSequenceNumber = GetSequenceKey(submissions);
                string dossierKey = $"Viewer_GetDossierEntityWithPriviledgeArchive_{dossierName}_{tempSequenceNumber}";
                if (dossierDic.ContainsKey(dossierKey))
                {
                    return dossierDic[dossierKey];
                }
                ICacheManager cacheManager = GetCacheFactory().GetCacheManager("DossierManager", typeof(NodeBuilderBase).FullName);
                EctdApplication dossier = cacheManager.GetData(dossierKey) as EctdApplication;
                IEctdManagerBusiness manager = null;
                // Only a miss in both caches reaches the business layer; a dossier that is not
                // found returns null and is not cached.
                if (dossier == null)
                {
                    dossier = GetDossierManagerBusiness().GetEctdApplicationByName(repository, dossierName, submissions);
                    if (dossier == null) return null;
                }
                // Privileges are applied again even when the dossier comes from the shared cache,
                // using the manager chosen by the dossier's region and type.
                manager = GetEctdManagerBusiness(dossier.Region, dossier.DossierType);
                manager.ApplyPrivilege(dossier);
                dossierDic.Add(dossierKey, dossier);
                cacheManager.AddOrUpdate(dossierKey, dossier);
                return dossier;
            }
            catch (Exception exx)
            {
                Log.Error("GetDossierEntityWithPriviledge: " + exx.Message);
                return null;
            }
        }

        /// <summary>
        /// Same two-level cache flow as the overload above, but the dossier is looked up by its
        /// numeric key.
        /// </summary>
        public EctdApplication GetDossierEntityWithPriviledge(long dossierKey, string[] submissions = null)
        {
            try
            {
                var tempSequenceNumber = GetSequenceKey(submissions);
                string dossierKeyDic = $"Viewer_GetDossierEntityWithPriviledgeArchive_{dossierKey}_{tempSequenceNumber}";
                if (dossierDic.ContainsKey(dossierKeyDic))
                {
                    return dossierDic[dossierKeyDic];
                }
                ICacheManager cacheManager = GetCacheFactory().GetCacheManager("DossierManager", typeof(NodeBuilderBase).FullName);
                EctdApplication dossier = cacheManager.GetData(dossierKeyDic) as EctdApplication;

                IEctdManagerBusiness manager = null;
                if (dossier == null)
                {
                    dossier = GetDossierManagerBusiness().GetEctdApplicationByKey(dossierKey);
                    if (dossier == null) return null;
                }
                manager = GetEctdManagerBusiness(dossier.Region, dossier.DossierType);
                manager.ApplyPrivilege(dossier);
                dossierDic.Add(dossierKeyDic, dossier);
                cacheManager.AddOrUpdate(dossierKeyDic, dossier);
                return dossier;
            }
            catch (Exception exx)
            {
                Log.Error("GetDossierEntityWithPriviledge: " + exx.Message);
                return null;
            }
        }

        /// <summary>
        /// In-progress dossiers use their own key prefix and are loaded through the connection's
        /// key.
        /// </summary>
        public EctdApplication GetDossierEntityWithPriviledge(EctdConnection connection, string dossierName, string[] submissions = null)
        {
            try
            {
                var tempSequenceNumber = GetSequenceKey(submissions);
                string dossierKey = $"Viewer_GetDossierEntityWithPriviledgeInProgress_{dossierName}_{tempSequenceNumber}";
                if (dossierDic.ContainsKey(dossierKey))
                {
                    return dossierDic[dossierKey];
                }
                ICacheManager cacheManager = GetCacheFactory().GetCacheManager("DossierManager", typeof(NodeBuilderBase).FullName);
                EctdApplication dossier = cacheManager.GetData(dossierKey) as EctdApplication;

                IEctdManagerBusiness manager = null;
                if (dossier == null)
                {
                    // The result is cast with "as", so a dossier that is not an EctdApplication is
                    // treated as not found.
                    dossier = GetDossierManagerBusiness().GetInProgressDossierByName(dossierName, connection.Key, submissions) as EctdApplication;
                    if (dossier == null) return null;
                }
                manager = GetEctdManagerBusiness(dossier.Region, dossier.DossierType);
                manager.ApplyPrivilege(dossier);
                dossierDic.Add(dossierKey, dossier);
                cacheManager.AddOrUpdate(dossierKey, dossier);
                return dossier;
            }
            catch (Exception exx)
            {
                Log.Error("GetDossierEntityWithPriviledge: " + exx.Message);
                return null;
            }
        }

        /// <summary>
        /// The manager is resolved by a name built from the upper-cased region, the ToSentenceCase
        /// form of the type and "Manager". For example, region "eu" gives a name starting with
        /// "EU". Its ACL-based granted-object service and the current user are passed as
        /// constructor arguments.
        /// </summary>
        protected IEctdManagerBusiness GetEctdManagerBusiness(string regionName = "", string ectdType = "")
        {
            IAclEntryDBAccess aclEntryAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
            IGrantedObjectBusiness grantedObjectManager = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object> { aclEntryAccess });
            var ectdManager = DIContainerAccess.Instance.Resolve<IEctdManagerBusiness>(regionName.ToUpper() + ectdType.ToSentenceCase() + "Manager", new List<object> { grantedObjectManager, _currentUser });
            return ectdManager;
        }

        /// <summary>
        /// Gets the ectd repository.
        /// </summary>
        /// <param name="dossierType">Type of the dossier.</param>
        /// <returns></returns>
        protected IEctdRepository GetEctdRepository(string dossierType)
        {
            // The repository is chosen by the dossier type name and receives the DMS credential as
            // its constructor argument.
            return DIContainerAccess.Instance.Resolve<IEctdRepository>(dossierType, new List<object> { DmsUtility.DmsAccessUtil.DmsCredential });
        }

        /// <summary>
        /// Only the first and last numbers go into the key, e.g. {"0001","0002","0003"} gives
        /// "0001_0003" and {"0001"} gives "0001". A null or empty array gives "".
        /// </summary>
        private string GetSequenceKey(string[] submissionNumbers)
        {
            string value = "";
            if (submissionNumbers != null && submissionNumbers.Length > 0)
            {
                value = submissionNumbers[0];
                if (submissionNumbers.Length > 1)
                    value = value + "_" + submissionNumbers[submissionNumbers.Length - 1];
            }

            return value;
        }

        /// <summary>
        /// Get order from section number.
        /// </summary>
        /// <param name="sectionNumber"></param>
        /// <returns></returns>
        public string GetOrderStringFromSectionNumber(string sectionNumber)
        {
            // Each dot-separated part that is a number is padded to two digits, and other parts
            // are kept as they are. For example, "3.2.P.1 Description" splits into "3", "2", "P",
            // "1 Description" and becomes "0302P01".
            if (string.IsNullOrEmpty(sectionNumber)) return "";

            string orderString = "";
            string[] sourceStrings = sectionNumber.Split('.');

            foreach (string str in sourceStrings)
            {
                // For a part that starts with a digit, only the text before the first space is
                // kept, which drops the title words after the last number.
                string tempStr = Regex.IsMatch(str, @"^\d") ? str.Split(' ')[0] : str;
                Int32 num;
                // A part such as "2a" fails to parse and is kept unpadded; numbers of three or
                // more digits are kept at their full length.
                orderString += Int32.TryParse(tempStr, out num) ? tempStr.PadLeft(2, '0') : str;
            }

            return orderString;
        }
    }
}
