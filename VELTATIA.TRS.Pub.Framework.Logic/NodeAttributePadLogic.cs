/*
 * Supports a node-attribute pad over DMS-backed publication nodes. It downloads a PDF rendition of
 * a document to a local path and turns a dropped path into a DMS file or folder. It also decides
 * whether a node's bound document is out of step in metadata, timestamp or version, and writes
 * those updates back. Most DMS operations follow the same chain: driver name from the document,
 * service endpoint from DmsManager, volume lookup, login, then work through a meta repository from
 * ServiceHelper, usually inside LogTimerFactory timers. Dependencies arrive as injected factory
 * delegates, and ServiceHelper and PubDragDrop are created lazily and cached. The Check methods
 * return true only when a change is detected and the node's volume is not locked, and the Update
 * methods persist through UpdateDb calls in a fixed order.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using Unity;
using VELTATIA.TRS.Common.Win.Base;
using System.Linq;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers;
using VELTATIA.TRS.Common.Configuration.Interface;

namespace VELTATIA.TRS.Pub.Framework.Logic
{
    /// <summary>
    /// Besides the logger, the only state kept between calls is the two cached services; every
    /// public method receives the node, document or file it works on as arguments.
    /// </summary>
    public class NodeAttributePadLogic
    {
        /// <summary>
        /// log4net.ILog
        /// </summary>
        private readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Backing cache for ServiceHelper, filled on the first read that finds an injected
        /// factory.
        /// </summary>
        private IServiceHelper _serviceHelper;

        /// <summary>
        /// Gets or sets the get service helper.
        /// </summary>
        /// <value>
        /// The get service helper.
        /// </value>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Gets the service helper.
        /// </summary>
        /// <value>
        /// The service helper.
        /// </value>
        public IServiceHelper ServiceHelper
        {
            get
            {
                // Without an injected factory the property stays null, so every DMS path in this
                // class depends on injection having happened first.
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        /// <summary>
        /// Gets or sets the get dms helper utilities.
        /// </summary>
        /// <value>
        /// The get dms helper utilities.
        /// </value>
        [Dependency]
        public Func<IDmsHelperUtilities> CreateDmsHelperUtilities { get; set; }

        /// <summary>
        /// Gets or sets the factory of the attribute mapping utilities.
        /// </summary>
        /// <value>
        /// The factory of the attribute mapping utilities.
        /// </value>
        [Dependency]
        public Func<AttributeMappingUtilities> CreateAttributeMappingUtilities { get; set; }

        /// <summary>
        /// Gets or sets the get configuration service.
        /// </summary>
        /// <value>
        /// The get configuration service.
        /// </value>
        [Dependency]
        public Func<IConfig> GetConfigService { get; set; }

        /// <summary>
        /// Backing cache for PubDragDrop, filled on first successful read.
        /// </summary>
        private PubDragDrop _pubDragDrop;

        /// <summary>
        /// Gets or sets the get PubDragDrop.
        /// </summary>
        /// <value>
        /// The get PubDragDrop.
        /// </value>
        [Dependency]
        public Func<PubDragDrop> GetPubDragDrop { get; set; }
        /// <summary>
        /// Gets the PubDragDrop.
        /// </summary>
        /// <value>
        /// The PubDragDrop.
        /// </value>
        public PubDragDrop PubDragDrop
        {
            get
            {
                // Same lazy pattern as ServiceHelper: the factory is retried on each read while it
                // returns null.
                if (_pubDragDrop == null && GetPubDragDrop != null)
                    _pubDragDrop = GetPubDragDrop();
                return _pubDragDrop;
            }
        }
        /// <summary>
        /// Gets or sets the get dms rendition service.
        /// </summary>
        /// <value>
        /// The get dms rendition service.
        /// </value>
        [Dependency]
        public Func<IDmsRendition> GetDmsRenditionService { get; set; }
        /// <summary>
        /// Gets the PDF rendition.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="sTarget">The s target.</param>
        /// <param name="SelectedNode">The selectedNode.</param>
        /// <returns></returns>
        public bool GetPdfRendition(FileObject document, ref string sTarget, IPubNode SelectedNode)
        {
            // A null document returns false before any DMS call; SelectedNode is dereferenced
            // below to find the driver name.
            if (document == null)
            {
                return false;
            }
            try
            {
                // Outer timer spans the whole method, including volume lookup and login.
                using (var metaTimer = LogTimerFactory.DMSTimer(Log, "GetPdfRendition"))
                {
                    using (IDmsMetaRepository dmsMetaRep = this.ServiceHelper.GetDmsMetaRepository())
                    {
                        // The driver name comes from the selected node's document, while the
                        // volume label, file ID and version come from the FileObject.
                        string driverName = SelectedNode.GetDocument().DmsDocument.Dms;
                        string endPoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(driverName);
                        DmsVolume volume = dmsMetaRep.GetVolume(endPoint, document.Volume);

                        string loginLocation = null;
                        if (document != null)
                        {
                            // Takes the first EndPointToDriver key whose value equals
                            // document.Dms, compared case-sensitively here but ignoring case in
                            // the IDocument overload. When that service needs a login location, it
                            // is the volume label joined to the file ID, so volume "VOL" and file
                            // "123" give "VOL123".
                            string loginService = dmsMetaRep.EndPointToDriver.Where(x => x.Value == document.Dms).Select(x => x.Key).FirstOrDefault();
                            if (dmsMetaRep.IsRequiredLoginLocation(loginService))
                                loginLocation = document.Volume + document.FileID;
                        }

                        // Inner timer with the same label measures only login and retrieval.
                        using (LogTimerFactory.DMSTimer(Log, "GetPdfRendition"))
                        {
                            using (IDmsManager DmsManager = this.ServiceHelper.DmsManager)
                            {
                                // Failed login or a null lookup result both fall through to the
                                // return false at the end of the using block.
                                if (DmsManager.LoginProcedure(volume, loginLocation))
                                {
                                    // Looks up the object by file ID and bound version label.
                                    DmsObject dmsObj = dmsMetaRep.VolumeGetDmsObjectFromLabel(volume, document.FileID, document.BindVersion);
                                    if (dmsObj != null)
                                    {
                                        DmsFile dmsFile = dmsObj as DmsFile;
                                        // The suffix check is case-sensitive, so "out.PDF" becomes
                                        // "out.PDF.pdf"; because sTarget is passed by ref, the
                                        // caller sees the adjusted path.
                                        if (!sTarget.EndsWith(".pdf"))
                                        {
                                            sTarget = sTarget + ".pdf";
                                        }
                                        bool bOk = false;
                                        // First pass tries each content type whose name contains
                                        // "pdf" in any case, in list order; the first download
                                        // that does not throw ends the loop, and failures are
                                        // logged at debug level so the next candidate is tried.
                                        foreach (string ext in dmsFile.ContentTypes)
                                        {
                                            if (ext.ToLower().IndexOf("pdf") != -1)
                                            {
                                                try
                                                {
                                                    dmsMetaRep.FileGetFileWithContentType(dmsFile, ext, sTarget);
                                                    bOk = true;
                                                    break;
                                                }
                                                catch (Exception exp)
                                                {
                                                    Log.Debug("GetPdfRendition::FileGetFileWithContentType", exp);
                                                }
                                            }
                                        }

                                        if (bOk)
                                        {
                                            return true;
                                        }

                                        // Fallback maps the file's primary content type to a DOS
                                        // extension. If that extension contains "pdf" it is mapped
                                        // back and the first content type used; otherwise the
                                        // first content type the volume lists for "pdf" is used.
                                        // Any exception here, including an empty mapping list at
                                        // index 0, makes the method return false.
                                        try
                                        {
                                            string sExt = dmsMetaRep.VolumeContentType2DosExt(volume, dmsFile.ContentType).ToLower();
                                            if (sExt.IndexOf("pdf") != -1)
                                            {
                                                dmsMetaRep.FileGetFileWithContentType(dmsFile, dmsMetaRep.VolumeDosExt2ContentType(volume, sExt)[0], sTarget);
                                            }
                                            else
                                            {
                                                dmsMetaRep.FileGetFileWithContentType(dmsFile, dmsMetaRep.VolumeDosExt2ContentType(volume, "pdf")[0], sTarget);
                                            }
                                        }
                                        catch (Exception exp)
                                        {
                                            Log.Debug("GetPdfRendition::VolumeContentType2DosExt", exp);
                                            return false;
                                        }
                                        // Success means only that the download call did not throw;
                                        // the written file itself is not inspected.
                                        return true;
                                    }
                                }
                            }
                        }
                        return false;
                    }
                }
            }
            catch (Exception exp)
            {
                // Exceptions outside the inner try blocks are logged at error level and rethrown,
                // so callers see them, unlike the debug-only handling of individual download
                // attempts.
                if (Log.IsErrorEnabled) Log.Error("GetPdfRendition threw exception: ", exp);
                throw;
            }
        }
        /// <summary>
        /// Gets the PDF rendition.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="sTarget">The s target.</param>
        /// <returns></returns>
        public bool GetPdfRendition(IDocument document, ref string sTarget)
        {
            // A null document returns false before any DMS call.
            if (document == null)
            {
                return false;
            }
            // The document's Dms driver must appear in DmsManager's driver name list; otherwise
            // false is returned without touching any volume.
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetPdfRendition"))
            {
                using (IDmsManager DmsManager = ServiceHelper.DmsManager)
                {
                    var driverList = DmsManager.GetDriverNameList();
                    if (!driverList.Contains(document.DmsDocument.Dms))
                    {
                        return false;
                    }
                }
            }
            try
            {
                using (var metaTimer = LogTimerFactory.DMSTimer(Log, "GetPdfRendition"))
                {
                    using (IDmsMetaRepository dmsMetaRep = this.ServiceHelper.GetDmsMetaRepository())
                    {
                        string driverName = document.DmsDocument.Dms;
                        string endPoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(driverName);
                        DmsVolume volume = dmsMetaRep.GetVolume(endPoint, document.DmsDocument.Volume);

                        string loginLocation = null;
                        // The login location is computed only when the volume was found; the
                        // driver match here ignores case, and the location is the volume label
                        // joined to InitialID.
                        if (volume != null)
                        {
                            string loginService = dmsMetaRep.EndPointToDriver.Where(x => String.Compare(x.Value, document.DmsDocument.Dms, true) == 0).Select(x => x.Key).FirstOrDefault();
                            if (dmsMetaRep.IsRequiredLoginLocation(loginService))
                                loginLocation = document.DmsDocument.Volume + document.DmsDocument.InitialID;
                        }

                        using (LogTimerFactory.DMSTimer(Log, "GetPdfRendition"))
                        {
                            using (IDmsManager DmsManager = this.ServiceHelper.DmsManager)
                            {
                                if (DmsManager.LoginProcedure(volume, loginLocation))
                                {
                                    // Uses InitialID rather than a file ID, together with the
                                    // document's bound version label.
                                    DmsObject dmsObj = dmsMetaRep.VolumeGetDmsObjectFromLabel(volume, document.DmsDocument.InitialID, document.BindVersion);
                                    if (dmsObj != null)
                                    {
                                        DmsFile dmsFile = dmsObj as DmsFile;
                                        // From here on the retrieval matches the FileObject
                                        // overload: the target path is forced to end in ".pdf",
                                        // PDF-like content types are tried first, then the
                                        // DOS-extension fallback runs.
                                        if (!sTarget.EndsWith(".pdf"))
                                        {
                                            sTarget = sTarget + ".pdf";
                                        }
                                        bool bOk = false;
                                        foreach (string ext in dmsFile.ContentTypes)
                                        {
                                            if (ext.ToLower().IndexOf("pdf") != -1)
                                            {
                                                try
                                                {
                                                    dmsMetaRep.FileGetFileWithContentType(dmsFile, ext, sTarget);
                                                    bOk = true;
                                                    break;
                                                }
                                                catch (Exception exp)
                                                {
                                                    Log.Debug("GetPdfRendition::FileGetFileWithContentType", exp);
                                                }
                                            }
                                        }

                                        if (bOk)
                                        {
                                            return true;
                                        }

                                        try
                                        {
                                            string sExt = dmsMetaRep.VolumeContentType2DosExt(volume, dmsFile.ContentType).ToLower();
                                            if (sExt.IndexOf("pdf") != -1)
                                            {
                                                dmsMetaRep.FileGetFileWithContentType(dmsFile, dmsMetaRep.VolumeDosExt2ContentType(volume, sExt)[0], sTarget);
                                            }
                                            else
                                            {
                                                dmsMetaRep.FileGetFileWithContentType(dmsFile, dmsMetaRep.VolumeDosExt2ContentType(volume, "pdf")[0], sTarget);
                                            }
                                        }
                                        catch (Exception exp)
                                        {
                                            Log.Debug("GetPdfRendition::VolumeContentType2DosExt", exp);
                                            return false;
                                        }
                                        return true;
                                    }
                                }
                            }
                        }
                        // Reached when login fails or the label lookup returns null.
                        return false;
                    }
                }
            }
            catch (Exception exp)
            {
                // Logged at error level and rethrown to the caller.
                if (Log.IsErrorEnabled) Log.Error("GetPdfRendition threw exception: ", exp);
                throw;
            }
        }

        /// <summary>
        /// check the file path is dos path
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <returns></returns>
        public string ConvertToDosPath(string filePath)
        {
            // Wraps the path in double quotes unless it already starts and ends with one, so C:\a
            // b\x.pdf becomes "C:\a b\x.pdf"; a path quoted only at one end gets a second pair. A
            // null path throws on StartsWith.
            if (!(filePath.StartsWith("\"") && filePath.EndsWith("\"")))
            {
                return string.Format("\"{0}\"", filePath);
            }
            else
                return filePath;
        }

        /// <summary>
        /// Handles the DragDrop event of the txtVolOutputLoc control.
        /// </summary>
        /// <param name="dmsFile">The selected Dms file from drag drop.</param>
        /// <param name="dmsFolder">The selected Dms folder from drag drop.</param>
        /// <param name="files">The list of file and folder from drag drop.</param>
        /// <param name="SelectedNode">The SelectedNode</param>
        public void txtVolOutputLoc_DragDrop(ref DmsFile dmsFile, ref DmsFolder dmsFolder, object[] files, IPubNode SelectedNode)
        {

            // Only the first dropped item is used, converted to a network path; an empty array
            // makes GetValue(0) throw before the try block, and a non-string item becomes null
            // through the as cast.
            FileSystemUtil util = new FileSystemUtil();
            string dosPath = util.ConvertToNetworkPath(files.GetValue(0) as string);
            try
            {
                using (var metaTimer = LogTimerFactory.DMSTimer(Log, "txtVolOutputLoc_DragDrop"))
                {
                    using (IDmsMetaRepository dmsMetaRep = this.ServiceHelper.GetDmsMetaRepository())
                    {
                        string driverName = SelectedNode.GetDocument().DmsDocument.Dms;
                        string endPoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(driverName);
                        // The volume is looked up from the dropped path itself rather than from a
                        // volume label.
                        DmsVolume selectedVolume = dmsMetaRep.GetVolume(endPoint, dosPath);

                        bool bFilename;//不使用
                        // Resolves the path to a DMS object; the filename flag it reports is
                        // discarded.
                        DmsObject dmsObject = CreateDmsHelperUtilities().FlexibleGetDmsObject(selectedVolume, dosPath, out bFilename);
                        // Exactly one ref parameter is assigned and the other keeps the caller's
                        // value; a result that is not a DmsFile, including null, sets dmsFolder
                        // through the as cast, which gives null for anything that is not a folder.
                        if (dmsObject is DmsFile)
                        {
                            dmsFile = (dmsObject as DmsFile);
                        }
                        else
                        {
                            //pass DmsFolder for multiple attribute
                            dmsFolder = (dmsObject as DmsFolder);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                if (Log.IsErrorEnabled) Log.Error("txtVolOutputLoc_DragDrop threw exception: ", exp);
                throw;
            }
        }

        /// <summary>
        /// allows the attribute mapping.
        /// </summary>
        /// <returns></returns>
        private bool AllowAttributeMapping()
        {
            // Per-user key in the "AttributeMapping" section, so a user named admin is looked up
            // as "AllowAddFiles.admin".
            string csKey = "AllowAddFiles." + ServiceHelper.LoginService.User.Name;
            var config = this.GetConfigService().GetConfig("AttributeMapping", csKey);

            // A missing entry or one with ID 0 means false. Otherwise the value must parse with
            // bool.Parse, which accepts "True" or "false" in any case; any other text is logged at
            // debug level and treated as false.
            if (config != null && config.ID != 0)
            {
                try
                {
                    return bool.Parse(config.StringValue);
                }
                catch (Exception exp)
                {
                    Log.Debug(exp.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the meta data.
        /// </summary>
        /// <param name="selectedNode">The selected node.</param>
        /// <param name="dmsFile">The DMS file.</param>
        /// <returns></returns>
        public bool CheckMetaData(IPubNode selectedNode, DmsFile dmsFile)
        {
            // Outline nodes never report a metadata change, and neither does any node when
            // attribute mapping is not allowed for the user.
            if (!(selectedNode is IOutlineNode))
            {
                if (AllowAttributeMapping())
                {
                    // The mapped attributes are read from the DMS file and compared with the
                    // node's current fields.
                    IDocumentNode selectedDocumentNode = selectedNode as IDocumentNode;
                    Hashtable mappedAttributeList = CreateAttributeMappingUtilities().GetMappedAttributes(dmsFile);

                    IDictionaryEnumerator enumerator = mappedAttributeList.GetEnumerator();
                    bool isChangedInMetaData = false;
                    // Keys are compared lowercased and unknown keys are ignored; the scan stops at
                    // the first difference. For example, a mapped node-title of "Intro" against a
                    // node Name of "Introduction" marks a change.
                    while (enumerator.MoveNext())
                    {
                        string XpathValue = enumerator.Value.ToString();

                        switch (enumerator.Key.ToString().ToLower())
                        {
                            case "node-title":
                                if (selectedDocumentNode.Name != XpathValue)
                                {
                                    isChangedInMetaData = true;
                                }
                                break;
                            case "node-short-title":
                                if (selectedDocumentNode.ShortTitle != XpathValue)
                                {
                                    isChangedInMetaData = true;
                                }
                                break;
                            case "node-output-mapping":
                                if (selectedDocumentNode.OutputMapping != XpathValue)
                                {
                                    isChangedInMetaData = true;
                                }
                                break;
                            case "node-number":
                                if (selectedDocumentNode.NodeNumber != XpathValue)
                                {
                                    isChangedInMetaData = true;
                                }
                                break;
                        }
                        if (isChangedInMetaData)
                            break;
                    }
                    // A detected difference counts only when the node's volume is not locked.
                    if (isChangedInMetaData)
                    {
                        return !selectedNode.Volume.IsLocked;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the page count and time stamp.
        /// </summary>
        /// <param name="selectedNode">The selected node.</param>
        /// <param name="dms">The dms.</param>
        /// <param name="document">The document.</param>
        /// <returns></returns>
        public bool CheckPageCountandTimeStamp(IPubNode selectedNode,DmsFile dms, IDocument document)
        {
            // Defaults to performing the timestamp check unless the per-user property switches it
            // off.
            bool doNotCheckTimeStamp=false;

            var properyClient = this.ServiceHelper.PropertyService;
            //==Check Login User is Legacy User Type "doNotCheckTimeStamp"
            object csVal = properyClient.GetProperty("NodeAttribute.DoNotCheckTimeStamp." + this.ServiceHelper.LoginService.User.Name);
            // The property "NodeAttribute.DoNotCheckTimeStamp.<user name>" skips the check when
            // its text equals "true" in any case; the method then returns false.
            if (csVal != null)
                doNotCheckTimeStamp = String.Equals(csVal.ToString(), "true", StringComparison.OrdinalIgnoreCase);


            if (doNotCheckTimeStamp)
                return false;
            DateTime fileInDMSModifiedTime;
            try
            {
                using (var methodTimer = LogTimerFactory.DMSTimer(Log, "CheckPageCountandTimeStamp"))
                {
                    using (IDmsMetaRepository dmsMetaRep = this.ServiceHelper.GetDmsMetaRepository())
                    {
                        // Reads the DMS modified time for the content type of the bound version's
                        // primary rendition.
                        fileInDMSModifiedTime = dmsMetaRep.FileGetModifiedTime(dms, document.BindDmsVersion.PrimaryDmsRendition.ContentType);
                    }
                }
            }
            catch (Exception exp)
            {
                // On failure the current time is used, which usually differs from the stored date,
                // so a failed lookup tends to be reported as a change.
                Log.Debug("CheckPageCountandTimeStamp", exp);
                fileInDMSModifiedTime = DateTime.Now;
            }
            // With no stored date there is nothing to compare and the method returns false.
            if (document.BindDmsVersion.UpdatedDate != null)
            {
                // Year through minute must match exactly and seconds may differ by at most 1. So
                // 10:15:30 against 10:15:31 matches, but 10:15:30 against 10:15:32 does not, and
                // 10:15:59 against 10:16:00 differs because the minute differs.
                if ((fileInDMSModifiedTime.Year != document.BindDmsVersion.UpdatedDate.Value.Year
                            || fileInDMSModifiedTime.Month != document.BindDmsVersion.UpdatedDate.Value.Month
                            || fileInDMSModifiedTime.Day != document.BindDmsVersion.UpdatedDate.Value.Day
                            || fileInDMSModifiedTime.Hour != document.BindDmsVersion.UpdatedDate.Value.Hour
                            || fileInDMSModifiedTime.Minute != document.BindDmsVersion.UpdatedDate.Value.Minute
                            || Math.Abs(fileInDMSModifiedTime.Second - document.BindDmsVersion.UpdatedDate.Value.Second) > 1))
                {
                    // When the mapped metadata also differs, this returns false, whereas
                    // CheckMetaData returns true for the same input; otherwise the result depends
                    // on the volume lock.
                    if (CheckMetaData(selectedNode, dms))
                    {
                        return false;
                    }
                    return !selectedNode.Volume.IsLocked;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the bind version.
        /// </summary>
        /// <param name="selectedNode">The selected node.</param>
        /// <param name="dmsFile">The DMS file.</param>
        /// <param name="updateDocumentBindVersionType">Type of the update document bind version.</param>
        /// <returns></returns>
        public bool CheckBindVersion(IPubNode selectedNode, DmsFile dmsFile, string updateDocumentBindVersionType)
        {
            // Only the exact, case-sensitive string "LATEST" compares against the highest version
            // label; any other value, including null, relies on the file's IsCurrent flag instead.
            if (updateDocumentBindVersionType == "LATEST")
            {
                if (!IsLatestDmsFile(dmsFile))
                {
                    // True means the file is not at the requested version and the volume can be
                    // edited.
                    return !selectedNode.Volume.IsLocked;
                }
            }
            else
            {
                if (!dmsFile.IsCurrent)
                {
                    return !selectedNode.Volume.IsLocked;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether [is latest DMS file] [the specified dms file].
        /// </summary>
        /// <param name="dmsFile">The dms file.</param>
        /// <returns>
        ///   <c>true</c> if [is latest DMS file] [the specified dms file]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsLatestDmsFile(DmsFile dmsFile)
        {
            // Labels are sorted part by part, numerically where both parts are numbers, so "1.10"
            // sorts after "1.9". An empty Versions list makes the index -1 and throws.
            List<string> oLabels = dmsFile.Versions.ToList();
            oLabels.Sort(CompareVersionLabels);
            // For Versions {"1.9", "1.10", "2"} the sorted last label is "2", so a file at "1.10"
            // is not the latest.
            return (dmsFile.VersionLabel == oLabels[oLabels.Count - 1].ToString());
        }

        /// <summary>
        /// Comparer for IsLatestDmsFile; a null label is treated as an empty string.
        /// </summary>
        private static int CompareVersionLabels(string a, string b)
        {
            string[] pa = (a ?? string.Empty).Split('.');
            string[] pb = (b ?? string.Empty).Split('.');
            for (int i = 0; i < Math.Min(pa.Length, pb.Length); i++)
            {
                int na, nb;
                // Each dot-separated part is compared numerically when both parse as int, and
                // otherwise with culture-sensitive string.Compare. So "1.9" against "1.10"
                // compares 9 with 10 and comes first, while "1.a" against "1.b" uses text order.
                int c = (int.TryParse(pa[i], out na) && int.TryParse(pb[i], out nb)) ? na.CompareTo(nb) : string.Compare(pa[i], pb[i]);
                if (c != 0) return c;
            }
            // When all shared parts are equal, the label with fewer parts sorts first, so "1.2"
            // precedes "1.2.1".
            return pa.Length.CompareTo(pb.Length);
        }

        /// <summary>
        /// Updates the page count.
        /// </summary>
        /// <param name="publication">The publication.</param>
        /// <param name="selectedPubNode">The selected pub node.</param>
        /// <returns></returns>
        public bool UpdatePageCount(IPublication publication,IPubNode selectedPubNode)
        {
            // A null node returns false at the end; other node kinds, or outline nodes without a
            // document, return false immediately.
            IDocument selectedDocument = null;
            if (selectedPubNode != null)
            {
                if (selectedPubNode is IDocumentNode)
                {
                    selectedDocument = (selectedPubNode as IDocumentNode).Document;
                }
                else if (selectedPubNode is IOutlineNode && (selectedPubNode as IOutlineNode).Document != null)
                {
                    selectedDocument = (selectedPubNode as IOutlineNode).Document;
                }
                else
                {
                    return false;
                }
                try
                {
                    string driverName = selectedDocument.DmsDocument.Dms;
                    // This method resolves the volume through DmsManager.GetVolume, not through
                    // the meta repository.
                    string endPoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(driverName);
                    DmsVolume volume = ServiceHelper.DmsManager.GetVolume(endPoint, selectedDocument.DmsDocument.Volume);
                    using (var metaTimer = LogTimerFactory.DMSTimer(Log, "UpdatePageCount"))
                    {
                        using (IDmsManager DmsManager = this.ServiceHelper.DmsManager)
                        {
                            // Login runs in its own timed block, and the manager is disposed when
                            // that block ends.
                            if (!DmsManager.LoginProcedure(volume))
                            {
                                return false;
                            }
                        }
                    }
                    using (var metaTimer = LogTimerFactory.DMSTimer(Log, "UpdatePageCount"))
                    {
                        using (IDmsMetaRepository dmsMetaRep = this.ServiceHelper.GetDmsMetaRepository())
                        {
                            // Content for the document is resolved through PubDragDrop, which also
                            // counts its pages.
                            DmsContent dmsContent = PubDragDrop.GetDmsContent(selectedDocument);

                            //Page Count
                            if (selectedDocument.DmsRendition.PdfDmsRendition != null)
                            {
                                selectedDocument.DmsRendition.PdfDmsRendition.PageCount = PubDragDrop.GetPageCount(dmsContent.DmsFile);
                                selectedDocument.DmsRendition.PdfDmsRendition.UpdateDb();
                            }
                            //Timestamp
                            selectedDocument.BindDmsVersion.UpdatedDate = dmsMetaRep.FileGetModifiedTime(dmsContent.DmsFile, dmsContent.DmsFile.ContentType);
                        }
                    }

                    // The version is saved before the node. Any exception is logged as two errors
                    // and returns false, and a PDF rendition already saved above stays saved.
                    selectedDocument.BindDmsVersion.UpdateDb();
                    selectedPubNode.UpdateDb();
                    return true;
                }
                catch (Exception exp)
                {
                    Log.Error(exp);
                    Log.Error("Unable update Time Stamp or Page Count for the current document!");
                }
            }
            return false;
        }

        /// <summary>
        /// Updates the document bind version.
        /// </summary>
        /// <param name="publication">The publication.</param>
        /// <param name="selectedPubNode">The selected pub node.</param>
        /// <param name="isDmsFileContentType">if set to <c>true</c> [is DMS file content type].</param>
        /// <param name="updateDocumentBindVersionType">Type of the update document bind version.</param>
        /// <returns></returns>
        public bool UpdateDocVersion(IPublication publication, IPubNode selectedPubNode, bool isDmsFileContentType, string updateDocumentBindVersionType)
        {
            // A null node, or a node without a document, returns false.
            if (selectedPubNode != null)
            {
                try
                {
                    IDocument selectedDocument = selectedPubNode.GetDocument();
                    if (selectedDocument != null)
                    {
                        DmsFile dmsFile;
                        IDmsHelperUtilities helper = CreateDmsHelperUtilities();
                        string driverName = selectedDocument.DmsDocument.Dms;
                        string endPoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(driverName);
                        DmsVolume volume = ServiceHelper.DmsManager.GetVolume(endPoint, selectedDocument.DmsDocument.Volume);
                        // Login happens before the meta repository is opened; failure is logged at
                        // info level and returns false.
                        if (!ServiceHelper.DmsManager.LoginProcedure(volume))
                        {
                            Log.Info("Login failed to volume " + volume.Name);
                            return false;
                        }
                        using (var methodTimer = LogTimerFactory.DMSTimer(Log, "methodname"))
                        {
                            using (IDmsMetaRepository dmsMetaRep = this.ServiceHelper.GetDmsMetaRepository())
                            {
                                // The update type string itself is passed as the version label
                                // argument, so it selects which version is fetched.
                                dmsFile = dmsMetaRep.VolumeGetDmsObjectFromLabel(volume, selectedDocument.DmsDocument.InitialID, updateDocumentBindVersionType) as DmsFile;
                            }
                        }
                        DmsContent dmsContent;

                        // The new version keeps the current rendition's content type when it
                        // offers it. Otherwise the file's primary content type is used only when
                        // isDmsFileContentType is true; when it is false the method returns false
                        // with nothing changed.
                        if (helper.HasContentType(dmsFile, selectedDocument.DmsRendition.ContentType))
                        {
                            //Updates Rendition with the same content type as DMSVersion
                            dmsContent = new DmsContent(dmsFile, selectedDocument.DmsRendition.ContentType);
                        }
                        else
                        {
                            if (!isDmsFileContentType)
                            {
                                return false;
                            }
                            //Updates Rendition with the DMSVersion ContentType
                            dmsContent = new DmsContent(dmsFile, dmsFile.ContentType);
                        }
                        // Replaces the document's rendition with the one loaded for the chosen
                        // content and the new version label.
                        selectedDocument.DmsRendition = GetDmsRenditionService().GetByDmsContent(dmsContent, dmsFile.VersionLabel);
                        IDmsDocument oDmsDocument = selectedDocument.DmsRendition.Version.Document;
                        IDmsRendition pdfRendition = null;

                        // The PDF rendition is the new rendition itself when that is a PDF.
                        // Otherwise one is added to the version from the file's PDF content type,
                        // if the file has one.
                        if (selectedDocument.DmsRendition.IsPdf)
                        {
                            pdfRendition = selectedDocument.DmsRendition;
                        }
                        //pdf is null when document is not load, need search database
                        if (pdfRendition == null && helper.HasPdfContentType(dmsFile))
                        {
                            pdfRendition = selectedDocument.DmsRendition.Version.AddRendition(helper.GetPdfContentType(dmsFile));
                        }

                        //set PageCount
                        if (pdfRendition != null && (pdfRendition.PageCount == null || pdfRendition.PageCount.Value == 0))
                        {
                            pdfRendition.PageCount = PubDragDrop.GetPageCount(new DmsContent(dmsFile, pdfRendition.ContentType));

                            //update db
                            pdfRendition.UpdateDb();
                        }

                        // Save order is the PDF rendition, then the main rendition when it is a
                        // different object reference, then the document, then the node.
                        if (selectedDocument.DmsRendition.PdfDmsRendition != null)
                        {
                            selectedDocument.DmsRendition.PdfDmsRendition.UpdateDb();
                        }
                        if (selectedDocument.DmsRendition != selectedDocument.DmsRendition.PdfDmsRendition)
                        {
                            selectedDocument.DmsRendition.UpdateDb();
                        }
                        selectedDocument.UpdateDb();
                        selectedPubNode.UpdateDb();
                        return true;
                    }
                }
                catch
                {
                    // Any exception is swallowed and logged with the requested version type, and
                    // the method then returns false.
                    Log.Error(string.Format("Unable to update document to {0} Version.", updateDocumentBindVersionType));
                }
            }
            return false;
        }

        /// <summary>
        /// Updates the meta data.
        /// </summary>
        /// <param name="publication">The publication.</param>
        /// <param name="selectedPubNode">The selected pub node.</param>
        /// <returns></returns>
        public (bool isUpdated, string propertyName) UpdateMetaData(IPublication publication, IPubNode selectedPubNode)
        {
            if (selectedPubNode != null)
            {
                try
                {
                    // The document comes from GetDocument, but attribute values are written
                    // through the node cast to IDocumentNode.
                    IDocumentNode selectedNode = selectedPubNode as IDocumentNode;
                    IDocument selectedDocument = selectedPubNode.GetDocument();

                    // Reported back to the caller: set to "node-title" when the mapped title is
                    // empty, and the update still returns true.
                    string propertyName = string.Empty;

                    if (selectedDocument != null)
                    {
                        string driverName = selectedDocument.DmsDocument.Dms;
                        IDmsManager DmsManager = ServiceHelper.DmsManager;
                        string endPoint = DmsManager.GetDriverServiceEndpoint(driverName);
                        DmsVolume volume = DmsManager.GetVolume(endPoint, selectedDocument.DmsDocument.Volume);
                        // A failed login returns (false, "") before any change is made.
                        if (!DmsManager.LoginProcedure(volume))
                        {
                            return (false, string.Empty);
                        }
                        using (var methodTimer = LogTimerFactory.DMSTimer(Log, "methodname"))
                        {
                            using (IDmsMetaRepository dmsMetaRep = this.ServiceHelper.GetDmsMetaRepository())
                            {
                                // Fetches the file at the document's bound version to read its
                                // mapped attributes.
                                DmsFile dmsFile = dmsMetaRep.VolumeGetDmsObjectFromLabel(volume, selectedDocument.DmsDocument.InitialID, selectedDocument.BindVersion) as DmsFile;
                               
                                Hashtable mappedAttributeList = CreateAttributeMappingUtilities().GetMappedAttributes(dmsFile);

                                IDictionaryEnumerator enumerator = mappedAttributeList.GetEnumerator();
                                // Applies each mapped value to the node. The title is applied only
                                // when non-empty, while the other fields are assigned even when
                                // empty, so an empty node-number clears the node number.
                                while (enumerator.MoveNext())
                                {
                                    string XpathValue = enumerator.Value.ToString();
                                    switch (enumerator.Key.ToString().ToLower())
                                    {
                                        case "node-title":
                                            if(!String.IsNullOrEmpty(XpathValue))
                                            {
                                                selectedNode.Name = XpathValue;
                                            }
                                            else
                                            {
                                                propertyName = enumerator.Key.ToString().ToLower();
                                            }
                                            break;
                                        case "node-short-title":
                                            selectedNode.ShortTitle = XpathValue;
                                            break;
                                        case "node-output-mapping":
                                            selectedNode.OutputMapping = XpathValue;
                                            break;
                                        case "node-number":
                                            selectedNode.NodeNumber = XpathValue;
                                            break;
                                    }
                                }
                                // Refreshes the stored timestamp from the file's primary content
                                // type inside the same repository scope.
                                selectedDocument.BindDmsVersion.UpdatedDate = dmsMetaRep.FileGetModifiedTime(dmsFile, dmsFile.ContentType);
                            }
                        }
                        // The version is saved before the node, and both saves happen after the
                        // repository is disposed.
                        selectedDocument.BindDmsVersion.UpdateDb();
                        selectedNode.UpdateDb();
                        return (true, propertyName);
                    }
                }
                catch (Exception exp)
                {
                    // Any failure is logged at debug and error level, and the method returns
                    // (false, "").
                    Log.Debug("UpdateMetaData", exp);
                    Log.Error("Unable to update current document MetaData.");
                }
            }

            return (false, string.Empty);
        }
    }
}
