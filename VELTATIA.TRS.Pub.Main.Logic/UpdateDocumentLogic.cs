/*
 * Works out which publishing nodes are out of step with their documents in the DMS, and which DMS
 * file each should be refreshed from. GetNodesToUpdate hands a fresh Hashtable to GetNodes.
 * GetNodes resolves each node's bound file through GetDmsFile and, by update type, lets one
 * comparison method add the node with the file to use. GetDmsFilesToUpdate instead maps every
 * resolvable node to a file, swapping in the CURRENT or LATEST version when the bound one is not
 * it. That label comes from the "UpdateDocBindType" app setting, read once per instance.
 * Hashtable.Add throws on a repeated key, so each node should appear once in the input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Logic;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Unity;
using DocumentUpdateTypes = VELTATIA.TRS.Pub.Framework.Interface.Enums.DocumentUpdateTypes;

namespace VELTATIA.TRS.Pub.Main.Logic
{
	public class UpdateDocumentLogic : IUpdateDocumentLogic
	{
		/// <summary>
		/// One logger, named after this class, is shared by all instances.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Empty means the app setting has not been read yet; after the first read it always holds
		/// CURRENT or LATEST.
		/// </summary>
		private string _updateDocumentBindVersionType = string.Empty;

		#region Service Dependencies, Constructor and Methods
		/// <summary>
		/// Invoked again on every use, both for the DMS manager and for a disposable meta
		/// repository that each call wraps in a using block.
		/// </summary>
		[Dependency]
		public Func<IServiceHelper> GetServiceHelper { get; set; }

		/// <summary>
		/// Gets or sets the factory method to create IAttributeMappingUtilities
		/// </summary>
		[Dependency]
		public Func<IAttributeMappingUtilities> GetAttributeMappingUtilities { get; set; }

        /// <summary>
        /// Gets or sets the factory method to create PubDragDrop
        /// </summary>
        [Dependency]
        public Func<PubDragDrop> CreatePubDragDrop { get; set; }
        #endregion

        /// <summary>
        /// The setting is matched case-insensitively: "latest" gives LATEST, while a missing, empty
        /// or any other value, or a failure reading configuration, gives CURRENT. For example,
        /// "Latest" becomes LATEST and "newest" becomes CURRENT.
        /// </summary>
        public string UpdateDocumentBindVersionType
        {
            get
            {
                if (_updateDocumentBindVersionType == string.Empty)
                {
                    try
                    {
                        var version = ConfigurationManager.AppSettings["UpdateDocBindType"];
                        if (StringHelper.IsNullOrEmpty(version, true))
                        {
                            _updateDocumentBindVersionType = "CURRENT";
                        }
                        else
                        {
                            if (version.ToLower() == "current")
                                _updateDocumentBindVersionType = "CURRENT";
                            else if (version.ToLower() == "latest")
                                _updateDocumentBindVersionType = "LATEST";
                            else
                                _updateDocumentBindVersionType = "CURRENT";
                        }
                    }
                    catch (Exception ex)
                    {
                        _updateDocumentBindVersionType = "CURRENT";
                        Log.Error(ex.Message, ex);
                    }
                }

                return _updateDocumentBindVersionType;
            }

        }

        /// <summary>
        /// When the bound file is not already the version carrying the configured label, the method
        /// adds the node with that labeled version and returns true. It returns false when the file
        /// already is that version. The lookup result is cast with as, so a result that is not a
        /// file is stored as null. Exceptions, including a duplicate node key, are logged and
        /// rethrown, which ends the loop in GetNodes early.
        /// </summary>
        public bool CompareBindVersion(DmsFile dmsFile, IPubNode node, Hashtable HashNodeList)
        {
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "CompareBindVersion"))
                {
                    using (var dmsMetaService = GetServiceHelper().GetDmsMetaRepository())
                    {
                        if (UpdateDocumentBindVersionType == "LATEST")
                        {
                            if (!dmsFile.IsLatest)
                            {
                                var dmsObject = dmsMetaService.VolumeGetDmsObjectFromLabel(dmsFile.Volume, dmsFile.InitialID, "LATEST") as DmsFile;
                                HashNodeList.Add(node, dmsObject);
                                return true;
                            }
                        }
                        else
                        {
                            if (!dmsFile.IsCurrent)
                            {
                                var dmsObject = dmsMetaService.VolumeGetDmsObjectFromLabel(dmsFile.Volume, dmsFile.InitialID, "CURRENT") as DmsFile;
                                HashNodeList.Add(node, dmsObject);
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("CompareBindVersion threw exception: ", ex);
                throw;
            }

            return false;
        }

        /// <summary>
        /// Flags the node with the bound file itself when its page count or its modified time
        /// differs from what the document recorded. The page count is compared only when the driver
        /// name of the file's repository equals the document's DMS name and the bound rendition's
        /// content type does not contain "pdf".
        /// </summary>
        public bool CompareTimeStampandPageCount(DmsFile dmsFile, IDocument document, IPubNode node, Hashtable HashNodeList)
        {
            #region Compare Page Count
            bool PageCountmissmatch = false;
            string DmsName = document.DmsDocument.Dms;
            string DriverName = GetServiceHelper().DmsManager.GetDriverName(dmsFile.Volume.DmsRepositoryName);
            if (DriverName.CompareTo(DmsName) == 0 && document.BindDmsVersion.PrimaryDmsRendition.ContentType.ToLower().IndexOf("pdf") == -1)
            {
                if (document.PdfPageCount != CreatePubDragDrop().GetPageCount(dmsFile))
                {
                    PageCountmissmatch = true;
                }
            }
            #endregion
            DateTime dt;
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "CompareTimeStampandPageCount"))
                {
                    using (var dmsMetaService = GetServiceHelper().GetDmsMetaRepository())
                    {
                        dt = dmsMetaService.FileGetModifiedTime(dmsFile, document.BindDmsVersion.PrimaryDmsRendition.ContentType);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error(ex.Message, ex);
                // A failed time lookup falls back to now, which flags the node unless the recorded
                // date is within about a second of the current time.
                dt = DateTime.Now; 
            }
            // Check for timestamp
            if (document.BindDmsVersion.UpdatedDate != null)
            {
                // Fields are compared down to the minute, with up to one second of slack. Recorded
                // 10:15:30 against DMS 10:15:31 passes, while 10:15:32 flags. Across a minute
                // boundary, 10:15:59 against 10:16:00 flags because the minutes differ. With no
                // recorded date the method returns false, even if the page count differed.
                if ((dt.Year != document.BindDmsVersion.UpdatedDate.Value.Year ||
                        dt.Month != document.BindDmsVersion.UpdatedDate.Value.Month ||
                       dt.Day != document.BindDmsVersion.UpdatedDate.Value.Day ||
                       dt.Hour != document.BindDmsVersion.UpdatedDate.Value.Hour ||
                       dt.Minute != document.BindDmsVersion.UpdatedDate.Value.Minute ||
                       Math.Abs(dt.Second - document.BindDmsVersion.UpdatedDate.Value.Second) > 1 ||
                       PageCountmissmatch) == true)
                {
                    HashNodeList.Add(node, dmsFile);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The modified-time lookup and check that come first lead to GetMetaData on every path, so
        /// the timestamp outcome does not change which nodes are added. Unlike CompareBindVersion,
        /// any exception here, including a duplicate node key from GetMetaData, is logged and
        /// swallowed.
        /// </summary>
        public void CompareMetaData(DmsFile dmsFile, IDocument document, IPubNode node, Hashtable HashNodeList)
        {
            try
            {
                DateTime dt;
                try
                {
                    using (LogTimerFactory.DMSTimer(Log, "CompareMetaData"))
                    {
                        using (var dmsMetaService = GetServiceHelper().GetDmsMetaRepository())
                        {
                            dt = dmsMetaService.FileGetModifiedTime(dmsFile, document.BindDmsVersion.PrimaryDmsRendition.ContentType);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed lookup falls back to now and is only logged.
                    dt = DateTime.Now;
                    Log.Error(ex.Message, ex);
                }
                // Check for timestamp
                if (document.BindDmsVersion.UpdatedDate != null)
                {
                    if (dt.Year != document.BindDmsVersion.UpdatedDate.Value.Year ||
                        dt.Month != document.BindDmsVersion.UpdatedDate.Value.Month ||
                       dt.Day != document.BindDmsVersion.UpdatedDate.Value.Day ||
                       dt.Hour != document.BindDmsVersion.UpdatedDate.Value.Hour ||
                       dt.Minute != document.BindDmsVersion.UpdatedDate.Value.Minute ||
                       Math.Abs(dt.Second - document.BindDmsVersion.UpdatedDate.Value.Second) > 1)
                    {
                        GetMetaData(dmsFile, document, node, HashNodeList);
                    }
                    else
                    {
                        GetMetaData(dmsFile, document, node, HashNodeList);
                    }

                }
                else
                {
                    GetMetaData(dmsFile, document, node, HashNodeList);
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("CompareMetaData threw exception: ", ex);
            }
        }

        /// <summary>
        /// Adds the node with the file at the first mapped attribute whose value differs from the
        /// matching node field. Keys are matched case-insensitively, values are compared exactly,
        /// and keys other than the four handled are ignored. For example, a mapped node-title
        /// "Summary" against a node named "summary" counts as a mismatch.
        /// </summary>
        public void GetMetaData(DmsFile dmsFile, IDocument document, IPubNode node, Hashtable HashNodeList)
        {
            // GetNodes sends no outline nodes to the metadata check.
            DocumentNode pubDocNode = node as DocumentNode;
            bool metaDataMissmatch = false;

            Hashtable attrList;
            attrList = GetAttributeMappingUtilities().GetMappedAttributes(dmsFile);
            IDictionaryEnumerator enumx = attrList.GetEnumerator();

            while (enumx.MoveNext())
            {
                switch (enumx.Key.ToString().ToLower())
                {
                    case "node-title":
                        if (pubDocNode.Name != enumx.Value.ToString()) { metaDataMissmatch = true; }
                        break;
                    case "node-short-title":
                        if (pubDocNode.ShortTitle != enumx.Value.ToString()) { metaDataMissmatch = true; }
                        break;
                    case "node-output-mapping":
                        if (pubDocNode.OutputMapping != enumx.Value.ToString()) { metaDataMissmatch = true; }
                        break;
                    case "node-number":
                        if (pubDocNode.NodeNumber != enumx.Value.ToString()) { metaDataMissmatch = true; }
                        break;
                    default:
                        break;
                }
                // Returning at the first mismatch means the node is added only once.
                if (metaDataMissmatch == true)
                {
                    HashNodeList.Add(node, dmsFile);
                    return;
                }
            }
        }

        /// <summary>
        /// Gets the list of dms documents which needs updation
        /// </summary>
        /// <param name="nodesCollection">Collection of nodes</param>
        /// <param name="updateType">Update Document Type</param>
        /// <returns> DmsObjectsToUpdate</returns>
        public Hashtable GetDmsFilesToUpdate(IList<IPubNode> nodesCollection, DocumentUpdateTypes updateType)
        {
            // Filled with node-to-file pairs. Any exception, including one rethrown by the
            // bind-version check or a duplicate node, ends the loop, and the pairs collected so
            // far are returned.
            Hashtable DmsObjectsToUpdate = new Hashtable();
            try
            {
                IDocument doc = null;
                foreach (IPubNode node in nodesCollection)
                {
                    // Outline nodes count only when they carry a document; document nodes are
                    // taken as they are, and any other node kind is skipped.
                    if (node is IOutlineNode && (node as IOutlineNode).Document != null)
                    {
                        doc = node.GetDocument();
                    }
                    else if (node is IDocumentNode)
                    {
                        doc = node.GetDocument();
                    }
                    else continue;

                    if (doc != null)
                    {
                        // A null file, from a failed login, a missing labeled version or an error,
                        // leaves the node out.
                        DmsFile dmsFile = GetDmsFile(doc);
                        // COMARE BINDVERSION
                        if (updateType == DocumentUpdateTypes.BindVersion && dmsFile != null)
                        {
                            // Same rule as CompareBindVersion, written inline. If the bound file
                            // is not at the configured label, the labeled version is stored and
                            // continue skips the add below, which would otherwise throw on the
                            // same key.
                            try
                            {
                                using (LogTimerFactory.DMSTimer(Log, "CompareBindVersion"))
                                {
                                    using (var dmsMetaService = GetServiceHelper().GetDmsMetaRepository())
                                    {
                                        if (UpdateDocumentBindVersionType == "LATEST")
                                        {
                                            if (!dmsFile.IsLatest)
                                            {
                                                DmsObjectsToUpdate.Add(node, dmsMetaService.VolumeGetDmsObjectFromLabel(dmsFile.Volume, dmsFile.InitialID, "LATEST") as DmsFile);
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            if (!dmsFile.IsCurrent)
                                            {
                                                DmsObjectsToUpdate.Add(node, dmsMetaService.VolumeGetDmsObjectFromLabel(dmsFile.Volume, dmsFile.InitialID, "CURRENT") as DmsFile);
                                                continue;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                if (Log.IsErrorEnabled)
                                    Log.Error("CompareBindVersion threw exception: ", ex);
                                throw;
                            }
                        }
                        // Reached when the type is not BindVersion or the bound file already
                        // carries the label, so the bound file itself is kept.
                        if (dmsFile != null)
                        {
                            DmsObjectsToUpdate.Add(node, dmsFile);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return DmsObjectsToUpdate;
        }

        /// <summary>
        /// Starting from an empty table means the result holds only nodes that a comparison
        /// flagged.
        /// </summary>
        public Hashtable GetNodesToUpdate(IList<IPubNode> nodesCollection, DocumentUpdateTypes docUpdateType)
        {
            Hashtable HashNodesList = new Hashtable();
            return GetNodes(nodesCollection, docUpdateType, HashNodesList);
        }

        /// <summary>
        /// Fills and returns the table it is given, so a caller may pass one that already holds
        /// entries. The comparisons' boolean results are ignored; only what they add to
        /// hashNodeList counts. An exception logged here stops the walk and returns the partly
        /// filled table.
        /// </summary>
        protected Hashtable GetNodes(IList<IPubNode> nodesCollection, DocumentUpdateTypes docUpdateType, Hashtable hashNodeList)
        {
            IDocument doc = null;
            try
            {
                foreach (IPubNode node in nodesCollection)
                {
                    if (node is IOutlineNode && (node as IOutlineNode).Document != null)
                    {
                        doc = node.GetDocument();
                    }
                    else if (node is IDocumentNode)
                    {
                        doc = node.GetDocument();
                    }
                    else continue;

                    if (doc != null)
                    {
                        DmsFile dmsFile = GetDmsFile(doc);
                        if (dmsFile != null)
                        {
                            switch (docUpdateType)
                            {
                                case DocumentUpdateTypes.Timestamp:
                                    CompareTimeStampandPageCount(dmsFile, doc, node, hashNodeList);
                                    break;
                                case DocumentUpdateTypes.BindVersion:
                                    CompareBindVersion(dmsFile, node, hashNodeList);
                                    break;
                                case DocumentUpdateTypes.MetaData:
                                    // Outline nodes are left out of the metadata check; the
                                    // content-change types have no comparison here and flag
                                    // nothing.
                                    if (node is IOutlineNode)
                                    {
                                        break;
                                    }

                                    CompareMetaData(dmsFile, doc, node, hashNodeList);

                                    break;
                                case DocumentUpdateTypes.ContentChanged:
                                    break;
                                case DocumentUpdateTypes.MetaDataAndContentChanged:
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return hashNodeList;
        }

        /// <summary>
        /// Finds the document's volume through the endpoint of its DMS driver, logs in, and fetches
        /// the object with the document's InitialID under its BindVersion label. It returns null
        /// when login fails, when the result is not a DmsFile, or on any exception, which is
        /// logged.
        /// </summary>
        public DmsFile GetDmsFile(IDocument doc)
        {
            try
            {
                IServiceHelper serviceHelper = GetServiceHelper();
                DmsVolume dmsVolume = serviceHelper.DmsManager.GetVolume(serviceHelper.DmsManager.GetDriverServiceEndpoint(doc.DmsDocument.Dms), doc.DmsDocument.Volume);

                if (serviceHelper.DmsManager.LoginProcedure(dmsVolume) == false)
                {
                    return null;
                }
                using (LogTimerFactory.DMSTimer(Log, "GetDmsFile"))
                {
                    using (var dmsMetaService = serviceHelper.GetDmsMetaRepository())
                    {
                        DmsFile dmsFile = dmsMetaService.VolumeGetDmsObjectFromLabel(dmsVolume, doc.DmsDocument.InitialID, doc.BindVersion) as DmsFile;
                        if (dmsFile != null) return dmsFile;
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                return null;
            }
        }
    }
}
