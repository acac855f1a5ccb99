/*
 * Reads the audit history of one subject (application, submission, folder, leaf, comment, user or
 * group) and returns it either as rows for a dialog or as an XML document. Both public paths map
 * the caller's subject type onto the audit service's SubjectType, fetch the entries, sort them by
 * LogDate ascending and build each message through GetString from a resource id plus arguments. A
 * folder request is widened: the folder's own entries are merged with those of every first-level
 * leaf object found in the region package for the given region and version. The user service is
 * resolved on first use from an injected factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.API.eCTD.Integration;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System.Xml;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.API.eCTD.Plugin.Controllers;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class AuditTrail : BaseLogic
    {
        private ILog Log = LogManager.GetLogger(typeof(AuditTrail));
        /// <summary>
        /// Cache behind UserService; stays null until the factory has been called and has returned
        /// a value.
        /// </summary>
        private IUserService _userService;

        #region Injected Service
        /// <summary>
        /// Used only by GetLeafObjects, to find the region package that can list a folder's leaf
        /// objects.
        /// </summary>
        [global::Unity.Dependency]
        public Lazy<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }
        #endregion

        #region Dependency
        [global::Unity.Dependency]
        public Func<IUserService> GetUserService { get; set; }

        /// <summary>
        /// The first access calls the factory and stores its result, so later accesses reuse the
        /// same instance; if the factory is unset or returns null, the property yields null and the
        /// next access tries again.
        /// </summary>
        public IUserService UserService { get { return _userService == null && GetUserService != null ? _userService = GetUserService() : _userService; } }

        #endregion

        #region Function
        /// <summary>
        /// Version and region are only used when historyType is FolderNode. The work runs
        /// synchronously and the result is wrapped in a completed task.
        /// </summary>
        public async Task<List<AuditTrailDialogModel>> GetHistoryList(long historyObjectId, AuditTrailSubjectType historyType, string version = null, string region = null)
        {
            try
            {
                // Time zone of the logged-in user, used below to shift every LogDate into that
                // user's zone for display.
                string userTimeZone = UserService.GetCurrentTimeZoneUser(LoggedinUser);
                IResourceService resourceService = ServiceHelper.ResourceService;
                // Called before any fetch, so an unmapped subject type fails here without reading
                // history.
                SubjectType subjectType = AuditTrailSubjectType2SubjectType(historyType);

                IEnumerable<IHistory> historyList = new List<TrsHistory>();
                if (subjectType == SubjectType.FolderNode)
                {
                    historyList = GetHistoryForFolderNode(historyObjectId, version, region);
                }
                else
                {
                    historyList = ServiceHelper.AuditTrailService.GetHistoryList(historyObjectId, (int)subjectType);
                }

                // OrderBy is a stable sort, so entries with equal LogDate keep their fetch order;
                // for a folder that puts the folder's own entries before its leaves' entries.
                historyList = historyList.OrderBy(x => x.LogDate).ToList();

                List<AuditTrailDialogModel> lstDialogModel = new List<AuditTrailDialogModel>();
                // The loop variable casts each IHistory to TrsHistory, so an entry of any other
                // IHistory type throws InvalidCastException.
                foreach (TrsHistory history in historyList)
                {
                    lstDialogModel.Add(new AuditTrailDialogModel
                    {
                        Action = GetString(resourceService, history.ResourceId, history.Arguments.ToArray()),
                        ActionBy = history.UserName,
                        ActionDate = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(history.LogDate, userTimeZone).ToString()
                    });
                }
                return await Task.FromResult(lstDialogModel);
            }
            catch (Exception e)
            {
                Log.Error("GetHistoryList throw error: ", e);
                // Bare throw keeps the original stack trace after logging.
                throw;
            }
        }
        #endregion

        #region Private Functions

        private SubjectType AuditTrailSubjectType2SubjectType(AuditTrailSubjectType auditTrailSubjectType)
        {
            // User and Group both map to SecurityTag, so they share one kind of history query; any
            // value not listed falls to the default branch and throws.
            switch (auditTrailSubjectType)
            {
                case AuditTrailSubjectType.Application:
                    return SubjectType.Application;
                case AuditTrailSubjectType.FolderNode:
                    return SubjectType.FolderNode;
                case AuditTrailSubjectType.User:
                case AuditTrailSubjectType.Group:
                    return SubjectType.SecurityTag;
                case AuditTrailSubjectType.LeafNode:
                    return SubjectType.LeafNode;
                case AuditTrailSubjectType.Submission:
                    return SubjectType.Submission;
                case AuditTrailSubjectType.Comment:
                    return SubjectType.Comment;
                default:
                    throw new Exception("AuditTrailSubjectType2SubjectType throw error: Can't parse AuditTrailSubjectType to SubjectType");
            }
        }
        /// <summary>
        /// Produces Histories &gt; Object(name, type) &gt; History(datetime, user) elements, with
        /// the message as each History's text. Dates are written as LogDate.ToString() and are not
        /// converted to the user's time zone, unlike GetHistoryList.
        /// </summary>
        public async Task<XmlDocument> ExportAsXml(AuditTrailSubjectType historyType, string historyObjectName, long historyObjectId, string version = null, string region = null)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml("<Histories/>");

            XmlNode rootNode = xmlDoc.CreateElement("Object");
            xmlDoc.DocumentElement.AppendChild(rootNode);

            XmlAttribute attr = null;
            // Each listed type copies historyObjectName into name and sets a fixed type label; the
            // default branch writes placeholder values instead.
            switch (historyType)
            {
                case AuditTrailSubjectType.Application:
                    attr = xmlDoc.CreateAttribute("name");
                    attr.Value = historyObjectName;
                    rootNode.Attributes.Append(attr);
                    attr = xmlDoc.CreateAttribute("type");
                    attr.Value = "Application History";
                    rootNode.Attributes.Append(attr);
                    break;
                case AuditTrailSubjectType.Submission:
                    attr = xmlDoc.CreateAttribute("name");
                    attr.Value = historyObjectName;
                    rootNode.Attributes.Append(attr);
                    attr = xmlDoc.CreateAttribute("type");
                    attr.Value = "Submission History";
                    rootNode.Attributes.Append(attr);
                    break;
                case AuditTrailSubjectType.FolderNode:
                    attr = xmlDoc.CreateAttribute("name");
                    attr.Value = historyObjectName;
                    rootNode.Attributes.Append(attr);
                    attr = xmlDoc.CreateAttribute("type");
                    attr.Value = "Folder History";
                    rootNode.Attributes.Append(attr);
                    break;
                case AuditTrailSubjectType.LeafNode:
                    attr = xmlDoc.CreateAttribute("name");
                    attr.Value = historyObjectName;
                    rootNode.Attributes.Append(attr);
                    attr = xmlDoc.CreateAttribute("type");
                    attr.Value = "Leaf History";
                    rootNode.Attributes.Append(attr);
                    break;
                case AuditTrailSubjectType.Comment:
                    attr = xmlDoc.CreateAttribute("name");
                    attr.Value = historyObjectName;
                    rootNode.Attributes.Append(attr);
                    attr = xmlDoc.CreateAttribute("type");
                    attr.Value = "Comment History";
                    rootNode.Attributes.Append(attr);
                    break;
                case AuditTrailSubjectType.User:
                    attr = xmlDoc.CreateAttribute("name");
                    attr.Value = historyObjectName;
                    rootNode.Attributes.Append(attr);
                    attr = xmlDoc.CreateAttribute("type");
                    attr.Value = "User History";
                    rootNode.Attributes.Append(attr);
                    break;
                case AuditTrailSubjectType.Group:
                    attr = xmlDoc.CreateAttribute("name");
                    attr.Value = historyObjectName;
                    rootNode.Attributes.Append(attr);
                    attr = xmlDoc.CreateAttribute("type");
                    attr.Value = "Group History";
                    rootNode.Attributes.Append(attr);
                    break;
                default:
                    attr = xmlDoc.CreateAttribute("name");
                    attr.Value = "Unknown Object History";
                    rootNode.Attributes.Append(attr);
                    attr = xmlDoc.CreateAttribute("type");
                    attr.Value = "Not Available";
                    rootNode.Attributes.Append(attr);
                    break;
            }

            // For a type that reached the default branch above, this mapping throws, so no
            // document is returned for it.
            SubjectType subjectType = AuditTrailSubjectType2SubjectType(historyType);
            IResourceService resourceService = ServiceHelper.ResourceService;

            IEnumerable<IHistory> historyList = new List<TrsHistory>();
            if (subjectType == SubjectType.FolderNode)
            {
                historyList = GetHistoryForFolderNode(historyObjectId, version, region);
            }
            else
            {
                historyList = ServiceHelper.AuditTrailService.GetHistoryList(historyObjectId, (int)subjectType);
            }

            // Same ascending, stable date order as GetHistoryList, so the dialog and the export
            // list entries identically.
            historyList = historyList.OrderBy(x => x.LogDate).ToList();
            foreach (TrsHistory history in historyList)
            {
                // Null entries are skipped here; the foreach cast lets a null through without
                // throwing.
                if (history != null)
                {
                    XmlNode historyNode = xmlDoc.CreateElement("History");
                    rootNode.AppendChild(historyNode);

                    attr = xmlDoc.CreateAttribute("datetime");
                    attr.Value = history.LogDate.ToString();
                    historyNode.Attributes.Append(attr);
                    attr = xmlDoc.CreateAttribute("user");
                    attr.Value = history.UserName;
                    historyNode.Attributes.Append(attr);

                    // Setting InnerText escapes any markup characters in the message, so they
                    // cannot add child nodes.
                    historyNode.InnerText = GetString(resourceService, history.ResourceId, history.Arguments.ToArray());
                }
            }

            XmlDeclaration xmldecl;
            // The declaration is created with no encoding and UTF-8 is set afterwards; inserting
            // it before the document element makes it the first node of the serialized output.
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", null, null);
            xmldecl.Encoding = "UTF-8";
            XmlElement root = xmlDoc.DocumentElement;
            xmlDoc.InsertBefore(xmldecl, root);

            return await Task.FromResult(xmlDoc);
        }

        /*
        A folder can have other leaf objects in it and each of those leaf objects can have history. 
        This function returns combined History for Folder Node and all of its 1st level leaf objects
        */
        private List<IHistory> GetHistoryForFolderNode(long historyObjectId, string version, string region)
        {
            // The folder's own entries are added first, then each leaf's, which is the order the
            // stable sort keeps for equal dates.
            SubjectType subjectType = SubjectType.FolderNode;

            List<IHistory> historyList = new List<IHistory>();
            historyList.AddRange(ServiceHelper.AuditTrailService.GetHistoryList(historyObjectId, (int)subjectType));

            long folderID = historyObjectId;
            // GetLeafObjects takes region before version, the reverse of this method's parameters.
            List<long> leafObjectIDs = GetLeafObjects(folderID, region, version);
            if (leafObjectIDs != null)
            {
                foreach (long objModID in leafObjectIDs)
                {
                    // One service call per leaf, using LeafNode as the subject type; a folder with
                    // three leaf objects gives four calls in all. Only direct leaf objects are
                    // read, not those of nested folders.
                    historyList.AddRange(ServiceHelper.AuditTrailService.GetHistoryList(objModID, (int)SubjectType.LeafNode));
                }
            }
            return historyList;
        }

        /// <summary>
        /// Formats a message through the resource service; if the lookup throws, the error is
        /// logged and a fallback of the resource id followed by the non-empty parameters is
        /// returned. Example: id "Res1" with parameters 5, null and "b" gives "Res1, 5, b", because
        /// Convert.ToString turns the null object into an empty string, which is skipped.
        /// </summary>
        public string GetString(IResourceService resourceService, string resourceId, object[] parameters)
        {
            try
            {
                return resourceService.GetString(resourceId, parameters);
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so control falls through to the
                // fallback text below.
                Log.Error(e.Message, e);
            }

            var formattedString = resourceId;
            foreach (var p in parameters)
            {
                var s = Convert.ToString(p);
                if (!StringHelper.IsNullOrEmpty(s, true))
                {
                    formattedString += $", {s}";
                }
            }

            return formattedString;
        }
        /// <summary>
        /// Get all leaf objects in a folder
        /// </summary>
        /// <param name="folderObjectId"></param>
        /// <returns></returns>
        private List<long> GetLeafObjects(long folderObjectId, string region, string version)
        {
            try
            {
                // FindRegionMefPackage picks the package for the region and version; if the result
                // is not an IClientMefPackage, the conditional access yields null and the call on
                // it fails, which the handler below logs and rethrows.
                LeafObjectCollection leafObjectCollection = ((TrsApplication.Value
                    .FindRegionMefPackage(region, version) as IClientMefPackage)?.LeafObject).GetLeafObjects(folderObjectId) as LeafObjectCollection;
                // The collection is copied into a plain list of IDs, since callers need only the
                // IDs to query each leaf's history.
                List<long> leafObjectIDs = new List<long>();
                foreach (ILeafObject doc in leafObjectCollection)
                {
                    leafObjectIDs.Add(doc.ID);
                }
                return leafObjectIDs;
            }
            catch (Exception ex)
            {
                Log.Error("GetLeafObjects throw error: ", ex);
                // Rethrown rather than returning an empty list, so a failed leaf lookup fails the
                // whole folder request instead of quietly returning only the folder's own entries.
                throw;
            }
        }
        #endregion
    }
}
