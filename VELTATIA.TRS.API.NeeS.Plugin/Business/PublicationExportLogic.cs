using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Main.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class PublicationExportLogic : BaseNeeSLogic
    {
        #region Services

        IExportPublication _exportPublicationService = null;
        /// <summary>
        /// Gets the export publication service.
        /// </summary>
        /// <value>The export publication service.</value>
        [Dependency]
        public Func<IExportPublication> GetExportPublicationService { get; set; }

        public IExportPublication ExportPublicationService
        {
            get
            {
                if (_exportPublicationService == null && GetExportPublicationService != null)
                {
                    _exportPublicationService = GetExportPublicationService();
                }
                return _exportPublicationService;
            }
        }

        Pub.Framework.Interface.IPublicationBrowserLogic _publicationBrowserService = null;
        [Dependency]
        public Func<Pub.Framework.Interface.IPublicationBrowserLogic> GetPublicationBrowserService { get; set; }

        public Pub.Framework.Interface.IPublicationBrowserLogic PublicationBrowserService
        {
            get
            {
                if (_publicationBrowserService == null && GetPublicationBrowserService != null)
                {
                    _publicationBrowserService = GetPublicationBrowserService();
                }
                return _publicationBrowserService;
            }
        }

        #endregion Services

        // Get Folder Business
        [Dependency]
        public Func<FolderBusiness> GetDmsFolderBusiness { get; set; }
        [Dependency]
        public Func<PublicationLogic> GetPublicationBusiness { get; set; }

        private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public async Task<object> ExportPublication(ExportModel request)
        {
            try
            {
                var fileName = request.PubName + ".ixp3";
                string expFileName = string.Empty;
                int pathChar = request.Path.LastIndexOf("\\");
                if (pathChar < (request.Path.Length - 1))
                {
                    expFileName = request.Path.Substring(pathChar + 1);
                }
                if (!string.IsNullOrEmpty(expFileName))
                {
                    if (!string.IsNullOrEmpty(expFileName) && expFileName.Substring(expFileName.LastIndexOf(".") + 1) != "ixp3")
                    {
                        throw new InvalidOperationException("Invalid export file extension! Please make sure the export file extension is \".ixp3\".");
                    }
                    fileName = expFileName;
                }
                else
                {
                    request.Path = request.Path + fileName;
                }
                //Check Path
                string dirPath = Path.GetDirectoryName(request.Path);
                if (dirPath.StartsWith("AmazonS3") && !dirPath.EndsWith("\\"))
                {
                    dirPath = dirPath + "\\";
                }
                var outFolder = await GetDmsFolderBusiness().GetFolder(dirPath, true);
                if (outFolder == null)
                {
                    throw new InvalidOperationException(string.Format("The path:\"{0}\\\" is invalid or not exists. Please check it again!", dirPath));
                }
                if (FileExistsInOutputFolder(outFolder, fileName))
                {
                    throw new InvalidOperationException("This export file name already exists! Please specify another name.");
                }
                //Get Publication
                var publicationToexport = await GetPublicationBusiness().GetPublication(request.SecurityKey, request.PubId, true);
                //Filter nodes
                IList<IPubNode> filteredNodes = FilterPubNodes(publicationToexport.RootNode.ChildNodes, request.SelectedNodes);

                //Export Options
                var exportService = GetExportPublicationService();
                exportService.Options = request.Options;
                exportService.Partial = request.Partial;
                exportService.Nodes.Clear();
                exportService.Path = request.Path;

                if (request.Partial)
                {
                    var selectedList = new ArrayList(filteredNodes.Count);
                    selectedList.AddRange(filteredNodes.ToArray());
                    exportService.Nodes = selectedList;
                }

                exportService.ExportPublicationToFile(publicationToexport, outFolder);
                ServiceHelper.AuditTrailService.AuditAsync(
                       new TrsHistory(
                           publicationToexport.ID, //entityID
                           8,
                           "AuditTrail.Publication.Exported.2", new[] { publicationToexport.Name, request.Path }));
                return await Task.FromResult((result: string.Format("Publication has been saved to: \"{0}\".", request.Path), isSuccess: true));
            }
            catch (Exception ex)
            {
                Log.ErrorFormat($"Publication export failed: {ex.Message}", "Publisher");
                return await Task.FromResult((result: string.Format("Publication export failed:\n{0}", ex.Message), isSuccess: false));
            }
        }

        public IList<IPubNode> FilterPubNodes(SortedList nodes, long[] ids)
        {
            var filteredNodesList = new List<IPubNode>();
            foreach (IPubNode node in nodes.Values)
            {
                if (ids.Contains(node.ID))
                {
                    filteredNodesList.Add(node);
                }
                if (node.ChildNodes != null)
                {
                    filteredNodesList.AddRange(FilterPubNodes(node.ChildNodes, ids));
                }
            }

            return filteredNodesList;
        }

        public bool FileExistsInOutputFolder(DmsFolder dmsFolder, string fileName)
        {
            string exportExt = fileName;
            IList<DmsObject> dmsObjects = null;
            using (var dmsRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                dmsObjects = dmsRepository.FolderGetChildren(dmsFolder);
            }

            foreach (var dmsObject in dmsObjects)
            {
                if (dmsObject is DmsFile dmsFile)
                {
                    string objName = string.Empty;
                    if (dmsFile.Name.IndexOf(".") != -1)
                    {
                        objName = dmsFile.Name;
                    }
                    else
                    {
                        objName = dmsFile.Name + "." + dmsFile.ContentType;
                    }
                    if (StringHelper.Equals(objName, exportExt, true, true, true))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
