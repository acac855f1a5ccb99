/*
 * Builds, applies, saves and loads numbering templates for the nodes of a publication tree, with
 * template files kept in the document store. ApplyNumbering turns incoming level models into a
 * template, picks either the root's children or a filtered set of selected nodes, lets the
 * template number them, and PopulateTree turns the numbered tree back into node models. Saving
 * runs SaveAutoNumberTemplate, SaveXml, ExportAutonumberLevelModelToFile, TransformObjectToXml and
 * ExportOnDms in that order. Loading runs LoadAutoNumberTemplate, ParseXml and LoadXmlDocument,
 * which copies the stored file to a temporary file before parsing it.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Business.Commands;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Pub.Framework.Logic;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.ICH.Base.Logic;
using VELTATIA.TRS.Pub.Main.Base;
using VELTATIA.TRS.Pub.Region.Core.Base;
using VELTATIA.TRS.Pub.Region.Core.Base.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Relies on GetPublicationLogicService, PublicationBrowserService and ServiceHelper, which it
    /// inherits rather than declares.
    /// </summary>
    public class AutoNumberLogic : PublicationBrowserLogic
    {
        /// <summary>
        /// One logger for the class; each public entry point writes its error here before
        /// rethrowing or returning a failure value.
        /// </summary>
        private static readonly ILog Log =  LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<IPublicationController> GetPublicationController { get; set; }

        /// <summary>
        /// Called once at the start of ApplyNumbering and SaveXml, and the levels that follow are
        /// added to the template this returns.
        /// </summary>
        [Dependency]
        public Func<AutoNumberTemplate> CreateAutoNumberTemplate { get; set; }

        [Dependency]
        public Func<AutoNumberLevel> CreateAutoNumberLevel { get; set; }

        [Dependency]
        public Func<FolderBusiness> GetDmsFolderBusiness { get; set; }

        public AutoNumberLogic(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
        }

        /// <summary>
        /// Nothing here is asynchronous; the level comes from the factory and is initialized for
        /// the given level number before being wrapped, and Task.FromResult only fits the async
        /// signature.
        /// </summary>
        public async Task<NeeSAutonumberLevelModel> InitializeAddLevel(int level)
        {
            AutoNumberLevel autoNumberLevel = CreateAutoNumberLevel();
            autoNumberLevel.Initialize1Param(level);
            return await Task.FromResult(new NeeSAutonumberLevelModel(autoNumberLevel));
        }

        /// <summary>
        /// The save flag goes three places: into GetPublication, into the template's
        /// ApplyNumbering, and into PopulateTree, where it lifts the depth limit. Errors are logged
        /// and rethrown.
        /// </summary>
        public async Task<IList<PublicationNodeModel>> ApplyNumbering(NeeSAutonumberTemplateModel autonumberTemplateModel, long pubId, bool save, CancellationToken cancellationToken)
        {
            try
            {
                AutoNumberTemplate autoNumberTemplate = CreateAutoNumberTemplate();
                // Levels are added to the template in the order the models arrive.
                foreach (NeeSAutonumberLevelModel model in autonumberTemplateModel.AutoNumberLevels)
                {
                    IAutoNumberLevel autoNumberLevel = new AutoNumberLevel();
                    autoNumberLevel.ContinuousNumbering = model.ContinuousNumbering;
                    autoNumberLevel.FormatString = model.FormatString;
                    autoNumberLevel.IncrementBy = model.IncrementBy;
                    autoNumberLevel.Level = model.Level;
                    autoNumberLevel.NumberType = model.NumberType;
                    autoNumberLevel.StartAt = model.StartAt;
                    autoNumberTemplate.Add(autoNumberLevel);
                }
                // The model's values are cast directly to the template's enum and array types.
                autoNumberTemplate.Application = (AutoNumberApplication)autonumberTemplateModel.Application;
                autoNumberTemplate.TypeApplications = (NodeType[])autonumberTemplateModel.TypeApplications;
                IList<TreeNodeModel> treeNodeModels = new List<TreeNodeModel>();
                var pub = await GetPublicationLogicService.GetPublication(pubId, save);
                // For a whole-publication run every top-level child of the root is converted;
                // otherwise only nodes matching SelectedNodeIds are kept, and the filtered result
                // must be an IList or the cast gives null.
                if (autonumberTemplateModel.Application == AutoNumberApplication.Publication)
                {
                    treeNodeModels = TreeNodeModel.ConvertNodeTo<TreeNodeModel>(pub.RootNode.ChildNodes, autoNumberTemplate.Application);
                }
                else
                {
                    treeNodeModels = TreeNodeModel.ConvertNodeTo<TreeNodeModel>(PublicationBrowserService.FilterPubNodes(pub.RootNode.ChildNodes, autonumberTemplateModel.SelectedNodeIds, cancellationToken) as System.Collections.IList, autoNumberTemplate.Application);
                }

                // The template numbers this collection, not the node models, and PopulateTree
                // later reads each item's Value and Children from it.
                LogicalTreeNodeCollection items = new LogicalTreeNodeCollection().FromList(treeNodeModels as System.Collections.IList, null, "Tag", "IsSelected", "Nodes") as LogicalTreeNodeCollection;
                autoNumberTemplate.ApplyNumbering(items, save);

                // Starts at depth 0; see PopulateTree for how depth limits the walk.
                return await PopulateTree(items, save, 0, cancellationToken);
            }
            catch (Exception ex)
            {
                Log.Error("ApplyNumbering throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Walks the numbered tree depth first, where count is the current depth. Unless save is
        /// set, it stops going deeper at depth 1000: a call with count 999 still builds its items,
        /// but their children are requested with count 1000 and come back as empty lists. A null
        /// collection also yields an empty list.
        /// </summary>
        public async Task<IList<PublicationNodeModel>> PopulateTree(LogicalTreeNodeCollection col, bool save, int count, CancellationToken cancellationToken)
        {
            var pubNodes = new List<PublicationNodeModel>();
            if (col != null && (count < 1000 || save))
            {
                foreach (LogicalTreeNode item in col)
                {

                    IPubNode pubNode = item.Value as IPubNode;

                    // Once cancelled, the current level returns an empty list instead of the items
                    // it had already built.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // Abort
                        return await Task.FromResult(new List<PublicationNodeModel>());
                    }

                    // The children are awaited in full before this node is added, so siblings are
                    // built strictly in order.
                    var publicationNodeModel = new PublicationNodeModel(pubNode, null)
                    {
                        Nodes = await PopulateTree((LogicalTreeNodeCollection)item.Children, save, count + 1, cancellationToken)
                    };
                    pubNodes.Add(publicationNodeModel);
                }
            }
            return pubNodes;
        }

        /// <summary>
        /// Parsing is synchronous; errors are logged and rethrown.
        /// </summary>
        public async Task<AutoNumberLoadModel> LoadAutoNumberTemplate(string path)
        {
            try
            {
                return await Task.FromResult(ParseXml(path));
            }
            catch (Exception ex)
            {
                Log.Error("LoadAutoNumberTemplate throw error: ", ex);
                throw;
            }
        }

        private AutoNumberLoadModel ParseXml(string path)
        {
            var autoNumberLoadModel = new AutoNumberLoadModel();

            XmlDocument doc = LoadXmlDocument(path);

            var rd = new XmlNodeReader(doc);

            // Deserializes as AutoNumberTemplate. ExportAutonumberLevelModelToFile writes a root
            // named ArrayOfAutoNumberLevel, so loading a saved file depends on how the template
            // type maps to that root. The serializer reads the levels only; the application and
            // the node types are read from the root's attributes (a file without them keeps the
            // template's defaults).
            var ser = new XmlSerializer(typeof(AutoNumberTemplate));
            var autonumTemplate = ser.Deserialize(rd) as AutoNumberTemplate;
            // Enum.Parse throws on a name the enum lacks, and LoadAutoNumberTemplate logs and
            // rethrows that.
            if (doc.DocumentElement.HasAttribute("Application"))
                autonumTemplate.Application = (AutoNumberApplication)Enum.Parse(typeof(AutoNumberApplication), doc.DocumentElement.GetAttribute("Application"));
            if (doc.DocumentElement.HasAttribute("TypeApplications"))
                autonumTemplate.TypeApplications = Array.ConvertAll(doc.DocumentElement.GetAttribute("TypeApplications").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), t => (NodeType)Enum.Parse(typeof(NodeType), t));

            autoNumberLoadModel.NeeSAutonumberLevelModels = new List<NeeSAutonumberLevelModel>();
            // The template is enumerated as its levels, each cast to AutoNumberLevel, and one
            // model is made per level in order.
            foreach (AutoNumberLevel anl in autonumTemplate)
            {
                autoNumberLoadModel.NeeSAutonumberLevelModels.Add(new NeeSAutonumberLevelModel(anl));
            }
            autoNumberLoadModel.Application = autonumTemplate.Application;
            autoNumberLoadModel.TypeApplications = autonumTemplate.TypeApplications;
            return autoNumberLoadModel;
        }

        /// <summary>
        /// SaveXml catches its own exceptions and returns false, so a failed save normally shows up
        /// here as a false result rather than an exception.
        /// </summary>
        public async Task<bool> SaveAutoNumberTemplate(NeeSAutonumberLevelModel[] autoLevelModels, AutoNumberApplication application, NodeType[] typeApplications, string path)
        {
            try
            {
                return await Task.FromResult(await SaveXml(autoLevelModels, application, typeApplications, path));
            }
            catch (Exception ex)
            {
                Log.Error("SaveAutoNumberTemplate throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// The template is filled in here; the file content comes from the raw level models passed
        /// to ExportAutonumberLevelModelToFile, with the template's application and node types.
        /// </summary>
        private async Task<bool> SaveXml(NeeSAutonumberLevelModel[] autoLevelModels, AutoNumberApplication application, NodeType[] typeApplications, string path)
        {
            try
            {
                AutoNumberTemplate autoNumberTemplate = CreateAutoNumberTemplate();
                foreach (AutoNumberLevel autoNumberLevel in ConvertAutoNumberLevels(autoLevelModels))
                {
                    autoNumberTemplate.Add(autoNumberLevel);
                }
                autoNumberTemplate.Application = application;
                autoNumberTemplate.TypeApplications = typeApplications;

                // The directory part picks the folder in the document store, and the last path
                // segment becomes the stored file's name.
                string folderPath = VELTATIA.TRS.Common.Win.IO.Path.GetDirectoryName(path);
                string fileName = VELTATIA.TRS.Common.Win.IO.Path.GetFileName(path);
                var dmsFolder = await GetDmsFolderBusiness().GetFolder(folderPath, true);

                // This call logs its own errors and rethrows them, so they reach the catch below.
                ExportAutonumberLevelModelToFile(autoLevelModels, autoNumberTemplate.Application, autoNumberTemplate.TypeApplications, dmsFolder, fileName);
                // True is returned only after the export has finished storing the file.
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error("SaveXml throw error: ", ex);
                // Any failure, including one from the folder lookup, is logged and turned into
                // false.
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Makes one level per model through the level factory, keeping the input order and copying
        /// the six numbering fields.
        /// </summary>
        private IList<AutoNumberLevel> ConvertAutoNumberLevels(NeeSAutonumberLevelModel[] autoLevelModels)
        {
            IList<AutoNumberLevel> autoNumberLevels = new List<AutoNumberLevel>();
            foreach (NeeSAutonumberLevelModel autoLevelModel in autoLevelModels)
            {
                AutoNumberLevel autoNumberLevel = CreateAutoNumberLevel();
                autoNumberLevel.Level = autoLevelModel.Level;
                autoNumberLevel.NumberType = autoLevelModel.NumberType;
                autoNumberLevel.StartAt = autoLevelModel.StartAt;
                autoNumberLevel.IncrementBy = autoLevelModel.IncrementBy;
                autoNumberLevel.ContinuousNumbering = autoLevelModel.ContinuousNumbering;
                autoNumberLevel.FormatString = autoLevelModel.FormatString;
                autoNumberLevels.Add(autoNumberLevel);
            }
            return autoNumberLevels;
        }


        /// <summary>
        /// Writes an XML declaration, then an ArrayOfAutoNumberLevel root (the application and the
        /// node types, space separated, in its attributes), then one AutoNumberLevel element per
        /// model, and stores the result in the given folder.
        /// </summary>
        public void ExportAutonumberLevelModelToFile(NeeSAutonumberLevelModel[] autoLevelModels, AutoNumberApplication application, NodeType[] typeApplications, DmsFolder dmsFolder, string fileName)
        {
            try
            {
                XmlDocument xmlOutput = new XmlDocument();
                XmlNode header = xmlOutput.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                xmlOutput.AppendChild(header);
                XmlElement arrayRoot = xmlOutput.CreateElement("", "ArrayOfAutoNumberLevel", "");
                arrayRoot.SetAttribute("Application", application.ToString());
                // With no node types the attribute is left out, so ParseXml keeps the template's
                // default. Joining enum values writes their names, which Enum.Parse reads back.
                if (typeApplications != null)
                    arrayRoot.SetAttribute("TypeApplications", string.Join(" ", typeApplications));
                xmlOutput.AppendChild(arrayRoot);
                // Each level element is attached to the root first and then filled by
                // TransformObjectToXml.
                foreach (NeeSAutonumberLevelModel autoLevelModel in autoLevelModels)
                {
                    XmlNode autoNumberLevel = xmlOutput.CreateElement("", "AutoNumberLevel", "");
                    arrayRoot.AppendChild(autoNumberLevel);
                    TransformObjectToXml(autoLevelModel, autoNumberLevel, ref xmlOutput);
                }
                ExportOnDms(xmlOutput, dmsFolder, fileName);
            }
            catch (Exception ex)
            {
                Log.Error("ExportAutonumberLevelModelToFile throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Writes one child element per public property of the model's runtime type, named after
        /// the property, and skips null values. Booleans are lowercased ("True" becomes "true")
        /// because XmlSerializer accepts only the lowercase XML form when the file is loaded again.
        /// Other values use ToString.
        /// </summary>
        public void TransformObjectToXml(NeeSAutonumberLevelModel autoLevelModel, XmlNode autoNumberLevel, ref XmlDocument xmlOutput)
        {
            foreach (PropertyInfo property in autoLevelModel.GetType().GetProperties())
            {
                var name = property.Name;
                var value = autoLevelModel.GetType().GetProperty(property.Name).GetValue(autoLevelModel, null);
                if (value != null)
                {
                    XmlNode node = xmlOutput.CreateElement("", name, "");
                    node.InnerText = value.GetType().Name == "Boolean" ? value.ToString().ToLower() : node.InnerText = value.ToString(); 
                    autoNumberLevel.AppendChild(node);
                }
            }
        }

        /// <summary>
        /// Saves the document into memory and hands the stream to the repository as a new rendition
        /// named fileName in the given folder.
        /// </summary>
        public void ExportOnDms(XmlDocument exportFile, DmsFolder dmsFolder, string fileName)
        {
            try
            {
                using (IDmsMetaRepository mdr = ServiceHelper.GetDmsMetaRepository())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        exportFile.Save(ms);
                        // Rewinds after Save, which leaves the position at the end; without this
                        // the repository would read nothing.
                        ms.Position = 0;
                        var dmsFile = mdr.FolderCreateRenditionWithStream(dmsFolder, ms, fileName, null, NextVersion.New);

                        var path = mdr.RenditionGetFile(dmsFile);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("ExportOnDms throw error: ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns null when no volume matches the path, when fetching the file fails, or when the
        /// content doesn't parse as XML. The path inside the volume is everything after the volume
        /// name. For example, with the normalized path \root\Vol1\dir\file.xml and volume Vol1,
        /// tempPath is \dir\file.xml and the extension is xml.
        /// </summary>
        public XmlDocument LoadXmlDocument(string indexXmlPath)
        {
            // Separators are unified first so both the volume lookup and the IndexOf search below
            // see the same form.
            indexXmlPath = indexXmlPath.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
            DmsVolume dmsVolume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(indexXmlPath);
            if (dmsVolume == null)
                return null;
            string fileExtension = System.IO.Path.GetExtension(indexXmlPath).Replace(".", "");
            var volName = dmsVolume.Name.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
            var indexOfVol = indexXmlPath.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar).IndexOf(volName);
            var tempPath = indexXmlPath.Substring(indexOfVol + dmsVolume.Name.Length);
            using (IDmsMetaRepository dmsMetaRepo = ServiceHelper.GetDmsMetaRepository())
            {
                DmsFile dmsFile = dmsMetaRepo.VolumeGetDmsFileFromPath(dmsVolume, tempPath, fileExtension);
                // The temporary copy lives only inside this block; doc.Load reads it fully into
                // memory before the file is disposed.
                using (var tmpFile = new VELTATIA.TRS.WCF.DMS.Utilities.TempFile())
                {
                    string destFileId = tmpFile.FullName;
                    // Appends the extension when the temporary name lacks it, so the copied file
                    // carries the extension passed to the fetch call.
                    if (!destFileId.EndsWith("." + fileExtension))
                        destFileId += "." + fileExtension;
                    try
                    {
                        dmsMetaRepo.FileGetFileWithContentType(dmsFile, fileExtension, destFileId);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("LoadXmlDocument throw error: ", ex);
                        return null;
                    }

                    XmlDocument doc = new XmlDocument();
                    try
                    {
                        // With no resolver, Load doesn't fetch external resources such as DTDs
                        // referenced by the file.
                        doc.XmlResolver = null;
                        doc.Load(destFileId);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("LoadXmlDocument throw error: ", ex);
                        return null;
                    }
                    return doc;
                }
            }
        }
    }
}
