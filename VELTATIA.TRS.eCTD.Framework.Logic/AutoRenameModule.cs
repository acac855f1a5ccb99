/*
 * Decides whether an eCTD leaf qualifies for automatic renaming, builds a name from a template,
 * and makes that name unique. The template may hold the SEQNUM and SECTNUM tokens and a ".EXT"
 * ending. Uniqueness is checked two ways: against the xlink:href values of other leaves in the
 * same renaming scope, and against the file names stored in the DMS folder. Two helpers are
 * created lazily through injected factory delegates: FrameworkCommon walks the folder tree, and
 * IServiceHelper supplies the DMS manager and metadata repositories. Every DMS access follows the
 * same order: resolve the driver endpoint, get the volume, log in, then open a repository inside a
 * timed using block. GenerateProperName and ChangeFileNameConflict both append "-NN" suffixes
 * until a name is free, while CheckNameOccupied reports conflicts as text.
 */
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using LogManager = log4net.LogManager;
using System;
using System.Configuration;
using System.Reflection;
using System.Text.RegularExpressions;
using Unity;

namespace VELTATIA.TRS.eCTD.Framework.Logic
{
    public class AutoRenameModule : IAutoRenameModule, IDisposable
    {
        /// <summary>
        /// One logger shared by all instances, named after this class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds the result of GetFrameworkCommonLogic, filled on the first read of
        /// FrameworkCommonLogic.
        /// </summary>
        private FrameworkCommon _frameworkCommonLogic;
        /// <summary>
        /// Holds the result of GetServiceHelper, filled on the first read of ServiceHelper and
        /// disposed in Dispose.
        /// </summary>
        private IServiceHelper _serviceHelper;

        /// <summary>
        /// Delegate to method that will return a framework common logic to rename file name
        /// </summary>
        [Dependency]
        public Func<FrameworkCommon> GetFrameworkCommonLogic { get; set; }

        /// <summary>
        /// Gets a framework common logic to rename file name
        /// </summary>
        protected FrameworkCommon FrameworkCommonLogic
        {
            get
            {
                // The delegate runs at most once per instance while it returns non-null. If the
                // delegate was never injected, the property returns null, so it must be set before
                // any method that walks folders is called.
                if (_frameworkCommonLogic == null && GetFrameworkCommonLogic != null)
                {
                    _frameworkCommonLogic = GetFrameworkCommonLogic();
                }
                return _frameworkCommonLogic;
            }
        }

        // the function to get access to service helper
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Gets a ServiceHelper property
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            // Same lazy pattern as FrameworkCommonLogic; a null result is not cached, so the
            // delegate is invoked again on the next read.
            get { return _serviceHelper ?? (_serviceHelper = GetServiceHelper?.Invoke()); }
        }

        /// <summary>
        /// Tokens that ReplaceVariable substitutes in rename templates; every occurrence of a token
        /// is replaced.
        /// </summary>
        protected const string SequenceNumber = "SEQNUM";
        protected const string SectionNumber = "SECTNUM";

        /// <summary>
        /// AutoRenameModule
        /// </summary>
        [InjectionConstructor]
        public AutoRenameModule()
        {
        }

        /// <summary>
        /// Each entry is "folder title prefix|comma-separated content types". For example, a leaf
        /// under a folder titled "1.3.1 PIM data" qualifies if its content type is "zip" or "tgz"
        /// and is rejected if it is "pdf".
        /// </summary>
        private readonly string[] _specificPolicy = { "1.3.1 pim|zip,tgz" };

        /// <summary>
        /// Returns the rendition's content type in lower case. Values longer than three characters
        /// are mapped to a DOS extension by the DMS volume. Returns null if the leaf, its rendition
        /// or its content type is missing, or if the volume cannot be found.
        /// </summary>
        private string GetContentType(ILeafObject leaf)
        {
            if (leaf == null || leaf.DmsRendition == null || leaf.DmsRendition.ContentType == null)
            {
                return null;
            }

            try
            {
                string contentType = leaf.DmsRendition.ContentType.ToLower();
                // Values of three characters or fewer, such as "pdf", are returned unchanged. If
                // login fails, the lowercased raw value is returned without mapping.
                if (contentType.Length > 3)
                {
                    string driverEndPoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(leaf.FileObject.Dms);
                    var dmsVolume = ServiceHelper.DmsManager.GetVolume(driverEndPoint, leaf.DmsRendition.Volume);

                    // A null result makes IsPdfAndNotReference treat the leaf as not eligible.
                    if (dmsVolume == null) return null;

                    if (ServiceHelper.DmsManager.LoginProcedure(dmsVolume))
                    {
                        using (LogTimerFactory.DMSTimer(Log, "GetContentType"))
                        using (IDmsMetaRepository dmsUm = ServiceHelper.GetDmsMetaRepository())
                            contentType = dmsUm.VolumeContentType2DosExt(dmsVolume, leaf.DmsRendition.ContentType.ToLower());
                    }
                }

                return contentType;
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("GetContentType threw exception: ", ex);

                // The exception is logged and rethrown unchanged, so callers see the original
                // failure.
                throw;
            }
        }
          
        /// <summary>
        /// Only leaves in Normal status with a non-empty content type can qualify. A matching
        /// specific-policy folder decides the result outright. Otherwise the leaf qualifies if the
        /// app setting EnableAutoRenameForNonPdfLeaf is true, or if it is an original leaf whose
        /// content type contains "pdf".
        /// </summary>
        public bool IsPdfAndNotReference(ILeafObject leaf)
        {
            if (leaf == null || leaf.LeafNodeStatus != LeafStatus.Normal)
            {
                return false;
            }

            string contentType = GetContentType(leaf);
            if (StringHelper.IsNullOrEmpty(contentType, true))
            {
                return false;
            }

            IFolderObject folderObj = null;
            // A category folder is skipped, so the policy prefix is matched against the title of
            // the folder that GetParentFolder returns.
            if (leaf.ParentFolder.FolderType == FolderType.CategoryFolder)
            {
                folderObj = FrameworkCommonLogic.GetParentFolder(leaf.ParentFolder);
            }
            else
            {
                folderObj = leaf.ParentFolder;
            }

            if (folderObj != null)
            {
                var title = folderObj.Title;
                foreach (var policy in _specificPolicy)
                {
                    var keyvalues = policy.Split('|');
                    // The first policy whose prefix matches ends the check and returns false when
                    // no listed type is equal to the content type, even if the leaf is a PDF.
                    if (title.ToLower().StartsWith(keyvalues[0].ToLower()))
                    {
                        var cts = keyvalues[1].Split(',');
                        foreach (var c in cts)
                        {
                            if (contentType == c) { return true; }
                        }
                        return false;
                    }
                }
            }

            // This is a substring test, so any mapped type containing "pdf" counts; non-original
            // leaf types never count here.
            var isPdf = leaf.LeafType == LeafType.OriginalLeaf && (contentType.IndexOf("pdf") != -1);
            bool autoRenameForNonPdfLeaf = false;
            // The setting is read only if present, so a missing key means off. When it is on,
            // every leaf that got past the checks above qualifies, whatever its type.
            if (System.Configuration.ConfigurationManager.AppSettings["EnableAutoRenameForNonPdfLeaf"] != null)
            {
                autoRenameForNonPdfLeaf = new ConvertHelper().ToBoolean(System.Configuration.ConfigurationManager.AppSettings.Get("EnableAutoRenameForNonPdfLeaf"));
            }

            if (autoRenameForNonPdfLeaf)
                return autoRenameForNonPdfLeaf;

            return isPdf;
        }

        /// <summary>
        /// Ensure leaf title properly. Add a sequence number if a title is not proper. 
        /// The sequence number will be added before extension name.
        /// </summary>
        /// <param name="leaf"></param>
        /// <param name="newName"></param>
        /// <param name="oldName"></param>
        /// <returns>Proper title if provided title is not proper. Otherwise same value</returns>
        public virtual string GenerateProperName(ILeafObject leaf, string newName, string oldName)
        {
            // A null or empty proposal yields null instead of a name.
            if (string.IsNullOrEmpty(newName))
            {
                return null;
            }

            DmsDocumentHelper hp = new DmsDocumentHelper();

            int i = 0;
            // The body is the text before the last dot, or the whole name if there is none. It is
            // taken before newName is truncated below.
            int extensionPosition = newName.LastIndexOf(".");
            string fileNameBody =  extensionPosition == -1? newName: newName.Substring(0, extensionPosition);

            const int numberOfDigitForFileNameSequence = 2;

            // The full name is capped at 64 characters.
            if (newName.Length > 64)
            {
                newName = hp.FormatTitle(newName, 64, true);
            }

            //truncate file name if it's too long
            int fileNameBodyWithMaxLength = 64 - numberOfDigitForFileNameSequence - 1 - 4 ;   //optional sequence number is 3 and dot before doc extension is 1. dos extension could take 4 digital
            // The limit is 64 - 2 - 1 - 4 = 57. For example, a 70-character body is cut to 57, and
            // "-01" plus ".pdf" brings the name to exactly 64.
            if (fileNameBody.Length > fileNameBodyWithMaxLength)
                fileNameBody = hp.FormatTitle(fileNameBody, fileNameBodyWithMaxLength, false);

            //when the new name is different with old name only on sequence number, try to keep old sequence number if there is any
            if (oldName != null && oldName.IndexOf(fileNameBody) == 0 && newName.LastIndexOf(".") != -1)
            {
                string pattern = string.Empty;
                // The pattern is the escaped body, an optional hyphen with exactly two digits,
                // then the new extension with its dot escaped. For body "report" and new name
                // "report.pdf", it matches the old name "report-03.pdf".
                pattern = Regex.Escape(fileNameBody) + "(-[0-9]{" + numberOfDigitForFileNameSequence.ToString() + "})?\\" + newName.Substring(newName.LastIndexOf("."));
                Regex regex = new Regex(pattern);
                Match m = regex.Match(oldName);
                int seqNumber = -1;
                if (m.Success)
                {
                    // The old body is longer than the new one only if a suffix is present. The two
                    // digits after the last hyphen are read, so "report-03.pdf" gives 3.
                    if (oldName.Substring(0, oldName.LastIndexOf(".")).Length > fileNameBody.Length)
                    {
                        seqNumber = Convert.ToInt16(oldName.Substring(oldName.LastIndexOf('-') + 1, numberOfDigitForFileNameSequence));
                    }

                    // seqNumber stays -1 when the old name had no suffix, so both "report.pdf" and
                    // "report-03.pdf" are kept; only an explicit "-00" is dropped. The kept name
                    // is still checked by the loop below.
                    if (seqNumber != 0)
                    {
                        newName = oldName;
                    }
                }
            }

            // The counter starts at 0 on every call, so the loop tries "-01", "-02" and so on,
            // taking the extension from the current newName. If "report.pdf" is taken it tries
            // "report-01.pdf", then "report-02.pdf". Past 99 the suffix grows to three digits.
            while (!IsProper4XlinkHref(leaf, newName))
            {
                i++;
                string seqNr = string.Format("{0:D" + numberOfDigitForFileNameSequence.ToString() + "}", i);
                newName = fileNameBody + "-" + seqNr + (newName.LastIndexOf(".") == -1 ? string.Empty : newName.Substring(newName.LastIndexOf(".")));
            }
            return newName;
        }

        /// <summary>
        /// Makes newName unique among the files in the DMS folder that holds the leaf's bound
        /// version. On a clash it builds shortName + "-" + counter, padded to `style` digits, plus
        /// the extension. The counter i is passed by ref, so the caller sees the last number used.
        /// Returns null if login fails or anything throws.
        /// </summary>
        protected virtual string ChangeFileNameConflict(string newName, string shortName, ref int i, int style, ILeafObject leaf)
        {
            string tempNewName = newName;
            // The last href segment is the leaf's current file name; if it already equals newName,
            // no DMS lookup is made and newName is returned as it is.
            var selfLeafHref = leaf.HRef.Substring(leaf.HRef.LastIndexOf("/") + 1);

            // The second clause covers every case with a non-empty current name. The first adds
            // the case of an empty current name, but only when the leaf is alone in its folder.
            if ((leaf.ParentFolder.Leaves.Count == 1 && selfLeafHref != newName) ||
                (!string.IsNullOrEmpty(selfLeafHref) && selfLeafHref != newName))
            {
                bool catchException = false;

                try
                {
                    string driverEndPoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(leaf.FileObject.Dms);
                    var dmsVolume = ServiceHelper.DmsManager.GetVolume(driverEndPoint, leaf.FileObject.Volume);

                    if (ServiceHelper.DmsManager.LoginProcedure(dmsVolume))
                    {
                        using (LogTimerFactory.DMSTimer(Log, "ChangeFileNameConflict"))
                        using (IDmsMetaRepository dmsUm = ServiceHelper.GetDmsMetaRepository())
                        {
                            // The DMS file is found by the leaf's initial ID and its bound version
                            // label; its parent folder is the folder searched for clashes.
                            DmsFile df = dmsUm.VolumeGetDmsObjectFromLabel(dmsVolume, leaf.FileObject.InitialID, leaf.BindVersion) as DmsFile;
                            DmsFolder currentFolder = dmsUm.ObjectGetParent(df) as DmsFolder;

                            // check if same file name is already used in the parent folder
                            while (FileNameExists(tempNewName, currentFolder)) //If title change, also need to check if any file change in the current folder might refer to this title by using href.
                            {
                                // The counter is incremented before formatting. With style 2 and i
                                // = 0, an existing "report.pdf" leads to "report-01.pdf" being
                                // tried next.
                                i = i + 1;
                                string seqNr = string.Format("{0:D" + style.ToString() + "}", i);
                                tempNewName = shortName + "-" + seqNr + tempNewName.Substring(tempNewName.LastIndexOf("."));
                            }
                        }
                    }
                    else return null;
                }
                catch (Exception ex)
                {
                    var ts = ex.ToString();
                    catchException = true;
                }
                finally
                {
                    // Any exception in the lookup makes the method return null instead of a name.
                    if (catchException)
                    {
                        tempNewName = null;
                    }
                }
            }

            return tempNewName;
        }

        /// <summary>
        /// Compares newFileName without regard to case against each child that is a file; folders
        /// and other objects are skipped. A stored name without a dot gets "." and its content type
        /// appended, so "report" of type "pdf" compares as "report.pdf". Failures are logged and
        /// rethrown.
        /// </summary>
        private bool FileNameExists(string newFileName, DmsFolder targetDmsFolder)
        {
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "FileNameExists"))
                using (IDmsMetaRepository dmsUm = ServiceHelper.GetDmsMetaRepository())
                {
                    //get all the children under the target folder
                    var dmsObjects = dmsUm.FolderGetChildren(targetDmsFolder);
                    foreach (DmsObject dmsChildFilder in dmsObjects)
                    {
                        DmsFile dmsFile = dmsChildFilder as DmsFile;
                        if (dmsFile == null)
                        {
                            continue;
                        }

                        string currentFilename;

                        if (dmsFile.Name.IndexOf(".") == -1)
                        {
                            currentFilename = dmsFile.Name + "." + dmsFile.ContentType;
                        }
                        else
                        {
                            currentFilename = dmsFile.Name;
                        }

                        if (currentFilename.ToLower() == newFileName.ToLower())
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("FileNameExists threw exception: ", ex);

                throw;
            }
        }

        /// <summary>
        /// Replace sequence number, section number and extension name in a given string.
        /// </summary>
        /// <param name="leafObject"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual string ReplaceVariable(ILeafObject leafObject, string name)
        {
            // The template comes back untouched, and not even formatted, when the leaf has no
            // parent, no grandparent, or a grandparent without a title.
            string result = name;
            if (leafObject.ParentFolder == null || leafObject.ParentFolder.ParentFolder == null || leafObject.ParentFolder.ParentFolder.Title == null)
                return name;
            //1. find file type
            string href = Path.GetFileName(leafObject.HRef);
            string extensionName = string.Empty;
            // The extension is the text after the last dot of the href's file name, or empty if
            // there is no dot.
            int lastIndexOfDot = href.LastIndexOf(".");
            if (lastIndexOfDot >= 0)
            {
                extensionName = href.Substring(lastIndexOfDot + 1);
            }
            //2. find sequence number
            if (result.IndexOf(SequenceNumber) >= 0)
            {
                // The submission sequence number is padded to four digits, so 7 becomes "0007".
                string pnr = leafObject.Submission.SequenceNumber.ToString("0000");
                result = result.Replace(SequenceNumber, pnr);
            }
            //3. find section number
            if (result.IndexOf(SectionNumber) >= 0)
            {
                string dnr = leafObject.ParentFolder.SectionNumber;
                // Dots are removed from the section number, so "3.2.P.1" becomes "32P1".
                dnr = dnr.Replace(".", "");
                result = result.Replace(SectionNumber, dnr);
            }
            //4. replace extension name
            if (result.EndsWith(".EXT"))
            {
                // Only a trailing ".EXT" in upper case is handled; the dot is kept and "EXT" is
                // replaced, so "cover.EXT" with href "x/cover.pdf" becomes "cover.pdf".
                result = result.Substring(0, result.Length - 3) + extensionName;
            }

            // The result is limited to 64 characters, formatted using the leaf's underscore,
            // configuration and ICH naming options.
            result = new DmsDocumentHelper().FormatTitle(result, 64, true,
                                                         leafObject.IgnoreUnderscores, leafObject.EctdConfigs as ConfigCollection, leafObject.EnableIchNamingCheck);
            return result;
        }

        /// <summary>
        /// Get all properties of folder node group.
        /// </summary>
        /// <param name="leaf"></param>
        /// <returns></returns>
        protected MetaDataCollection GetFolderNodeGroupProperties(ILeafObject leaf)
        {
            MetaDataCollection properties;
            // A leaf inside a category folder takes its properties from the folder that
            // GetParentFolder returns, not from the category folder itself.
            if (leaf.ParentFolder.FolderType == FolderType.CategoryFolder)
            {
                IFolderObject parentFolder = FrameworkCommonLogic.GetParentFolder(leaf.ParentFolder);
                properties = parentFolder.NodeGroup.Properties as MetaDataCollection;
            }
            else
            {
                properties = leaf.ParentFolder.NodeGroup.Properties as MetaDataCollection;
            }
            return properties;
        }

        /// <summary>
        /// Determine whether the file name makes xlink:href properly
        /// </summary>
        /// <param name="leafObj"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        protected virtual bool IsProper4XlinkHref(ILeafObject leafObj, string newName)
        {
            // A null leaf or a holder leaf is always accepted. Otherwise the candidate href
            // replaces the last path segment, so "m1/eu/cover.pdf" with "cover-01.pdf" becomes
            // "m1/eu/cover-01.pdf".
            if (leafObj == null || leafObj.LeafType == LeafType.Holder)
                return true;
            //1. create path expression
            bool isOcc = true;
            string pathInfo = leafObj.HRef.Substring(0, leafObj.HRef.LastIndexOf("/") + 1) + newName;
            IFolderObject parentFolderObj = FrameworkCommonLogic.GetParentFolderForAutoRename(leafObj.ParentFolder);

            LeafObjectCollection leaves = parentFolderObj.Leaves as LeafObjectCollection;
            // The name is taken only if another non-reference leaf in the renaming-scope folder
            // has exactly this href (case-sensitive) and shares the same parent node according to
            // HasSameParentNodeWithoutHolder.
            foreach (ILeafObject tmpLeafObj in leaves)
            {
                if (leafObj.ID != tmpLeafObj.ID
                    && tmpLeafObj.LeafType != LeafType.Reference
                    && tmpLeafObj.HRef == pathInfo)
                {
                    if (HasSameParentNodeWithoutHolder(tmpLeafObj, leafObj))
                    {
                        isOcc = false;
                        break;
                    }
                }
            }
            return isOcc;
        }

        /// <summary>
        /// Check whether the given name is occupied in the specified src dossier path
        /// </summary>
        /// <param name="leafObj"></param>
        /// <param name="newName"></param>
        /// <param name="leaves"></param>
        /// <param name="invalidLeaf"></param>
        /// <returns>Error message describing the conflicting leaves</returns>
        public string CheckNameOccupied(ILeafObject leafObj, string newName, System.Collections.ArrayList leaves, ref System.Collections.Generic.IList<long> invalidLeaf)
        {
            // An empty result means no conflict, and only original leaves are checked. Unlike
            // IsProper4XlinkHref, this method reports leaves that do not share the parent node,
            // meaning distinct nodes that would end up with the same href.
            string errorMes = string.Empty;
            if (leafObj == null || leafObj.LeafType != LeafType.OriginalLeaf)
                return errorMes;

            string pathInfo = leafObj.HRef.Substring(0, leafObj.HRef.LastIndexOf("/") + 1) + newName;
            LeafObjectCollection leaves1 = leafObj.ParentFolder.Leaves as LeafObjectCollection;

            using (var svrHelper = ServiceHelper.GetDmsMetaRepository())
            {
                foreach (ILeafObject tmpLeafObj in leaves1)
                {
                    //since listOfItems do not contain all leaves under a physical folder, so leaves1 must be the complete leaves list under the physical folder
                    //If the tmpLeafObj is not a renamed leaf and its parent folder is not proposed to rename, then must do the name check now, as at the checking point,
                    //it does not know whether this folder is proposed to rename in the next step.
                    //however if this folder will be renamed later, then this checking will be repeated on victim leaf, that would not trigger unnecessary AutoRename
                    if (leafObj.ID != tmpLeafObj.ID && tmpLeafObj.LeafType == LeafType.OriginalLeaf && tmpLeafObj.HRef == pathInfo)
                    {
                        if (!HasSameParentNodeWithoutHolder(tmpLeafObj, leafObj))
                        {
                            // A clashing leaf that is already in the rename list is skipped if it
                            // is not deleted and its folder has an AutoRename template, unless
                            // both leaves are file-located on endpoints that allow the check to be
                            // ignored. If the list is not a LeafObjectCollection, every clash is
                            // reported.
                            LeafObjectCollection collection = leaves as LeafObjectCollection;
                            if (collection != null)
                            {
                                if (collection.Contains(tmpLeafObj))
                                {
                                    string endPoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(leafObj.DmsRendition.Dms);
                                    string tmpEndPoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(tmpLeafObj.DmsRendition.Dms);
                                    if (tmpLeafObj.Operation != Operation.Deleted && (leafObj.FileLocator != FileLocator.File || tmpLeafObj.FileLocator != FileLocator.File || !svrHelper.CanIgnoreCheckNameOccupied(endPoint) || !svrHelper.CanIgnoreCheckNameOccupied(tmpEndPoint))
                                        && tmpLeafObj.ParentFolder.AutoRename != null) //else the file will be renamed later, so no need to another hook now.
                                        continue;
                                }
                            }

                            // The clashing leaf's ID is added to the caller's list, and one
                            // paragraph per clash is appended to the message.
                            invalidLeaf.Add(tmpLeafObj.ID);
                            string cLeafPath = GetFolderTitle(leafObj);
                            string tmpLeafPath = GetFolderTitle(tmpLeafObj);
                            errorMes += "Xlink:Href of leaf ' " + cLeafPath + "/" + leafObj.FileObject.Name + " ' is going to change like the same as leaf ' " + tmpLeafPath + "/" + tmpLeafObj.FileObject.Name + " '.\r\n\r\n";
                        }
                    }
                }                
            }
            return errorMes;
        }

        /// <summary>
        /// Get title of leaf
        /// </summary>
        /// <param name="leafObject"></param>
        /// <returns></returns>
        private string GetFolderTitle(ILeafObject leafObject)
        {
            // Replaces "${Name}" placeholders in the parent folder title with node group property
            // values. For example, "Product ${Country}" with Country = "DE" gives "Product DE";
            // names with no matching property stay as written.
            string title = leafObject.ParentFolder.Title;
            if (title.IndexOf("$") > -1 && leafObject.ParentFolder.NodeGroup != null)
            {
                MetaDataCollection properties = GetFolderNodeGroupProperties(leafObject);
                if (properties != null)
                {
                    foreach (IMetaData property in properties)
                    {
                        if (title.IndexOf("${" + property.Name + "}") > -1)
                        {
                            title = title.Replace("${" + property.Name + "}", property.Value);
                        }
                    }
                }
            }
            return title;
        }

        /// <summary>
        /// Compares the renaming-scope folders from GetParentFolderForAutoRename, and the same ID
        /// means true. Otherwise it compares the leaves' direct parent folder IDs. It compares the
        /// grandparent IDs instead when both parent titles hold the same variables and both
        /// AutoRename templates resolve to matching names.
        /// </summary>
        private bool HasSameParentNodeWithoutHolder(ILeafObject leaf1, ILeafObject leaf2)
        {
            IFolderObject rf1 = FrameworkCommonLogic.GetParentFolderForAutoRename(leaf1.ParentFolder);
            IFolderObject rf2 = FrameworkCommonLogic.GetParentFolderForAutoRename(leaf2.ParentFolder);
            bool same = true;
            bool flag = false;
            if (leaf1 == null || leaf2 == null)
            {
                return false;
            }
            if (rf1 == null || rf2 == null)
            {
                return false;
            }
            if (rf1.ID == rf2.ID)
            {
                return true;
            }
            // Both scope titles must contain "$", but the variable lists are read from each leaf's
            // direct parent title.
            if (rf1.Title.IndexOf("$") != -1 && rf2.Title.IndexOf("$") != -1)
            {
                string[] v1 = GetVariables(leaf1.ParentFolder.Title);
                string[] v2 = GetVariables(leaf2.ParentFolder.Title);
                // The variable names must match in number and in order; two empty lists never
                // match.
                if (v1.Length != v2.Length || v1.Length == 0 || v2.Length == 0)
                {
                    flag = false;
                }
                else
                {
                    bool same1 = true;
                    for (int i = 0; i < v1.Length; i++)
                    {
                        if (v1[i] != v2[i])
                        {
                            same1 = false;
                            break;
                        }
                    }
                    if (same1)
                    {
                        //获取需要renaming的目录的autorename,变量代表的值
                        string v = rf1.AutoRename;
                        string w = rf2.AutoRename;
                        // if any one of folder level rename is null
                        if (v == null || w == null)
                        {
                            same = false;
                        }
                        else
                        {
                            string v11 = ReplaceVariable(leaf1, v);
                            string v22 = ReplaceVariable(leaf2, w);
                            // The templates match when ReplaceVariable leaves both unchanged, or
                            // when both resolve to the same text.
                            if (v11 == v && v22 == w)
                            {
                                flag = true;
                            }
                            else if (v11 == v22)
                            {
                                flag = true;
                            }
                        }
                    }
                }
            }
            long p1;
            long p2;
            // When flag is false, the direct parent folders must be the same folder; when it is
            // true, matching grandparents are enough.
            if (!flag)
            {
                p1 = leaf1.ParentFolder.ID;
                p2 = leaf2.ParentFolder.ID;
            }
            else
            {

                p1 = leaf1.ParentFolder.ParentFolder.ID;
                p2 = leaf2.ParentFolder.ParentFolder.ID;
            }
            if (p1 != p2)
            {
                same = false;
            }
            return same;
        }

        private string[] GetVariables(string str)
        {
            // Matches "${...}" holding letters, digits, whitespace, hyphens or underscores, and
            // returns the names without "$" and braces, in order. "A ${Country} ${Lang}" gives
            // ["Country", "Lang"].
            Regex r = new Regex("\\$\\{[A-Za-z0-9\\s\\-_]+\\}");
            MatchCollection m = r.Matches(str);
            string[] v = new string[m.Count];
            int j = 0;
            foreach (Match m1 in m)
            {
                v[j] = m1.Value;
                v[j] = v[j].Replace("$", "");
                v[j] = v[j].Replace("{", "");
                v[j] = v[j].Replace("}", "");
                j++;
            }
            return v;
        }

        /// <summary>
        /// Disposes the cached service helper and clears the cached references; because
        /// GetServiceHelper is also cleared, ServiceHelper returns null afterwards.
        /// </summary>
        public virtual void Dispose()
        {
            _serviceHelper?.Dispose();

            GetServiceHelper = null;
            _frameworkCommonLogic = null;
            GetServiceHelper = null;
        }
    }
}
