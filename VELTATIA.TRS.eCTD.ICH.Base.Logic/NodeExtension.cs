/*
 * Node extension for ICH submissions that turns an imported XML leaf element into a stored leaf
 * object under this node, and can tag leaves with a language-code property. For leaves that are
 * not deleted, CreateLeaf first resolves a DMS folder and rendition. It then copies the element's
 * identity and lifecycle fields and rewrites the href for Japanese export jobs. Last, it saves the
 * leaf, applies the language and EAEU properties, writes two audit entries and attaches the leaf
 * to the node handle. Settings is read lazily from the owning submission and cached.
 */
using System;
using System.IO;
using System.Reflection;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Base.Dms;
using Property = VELTATIA.TRS.Common.Core.Logic.Property;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.WCF.DMS.Domain;
using Unity;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class NodeExtension : Core.Base.NodeExtension
    {
        /// <summary>
        /// Property value name under which a leaf's language code is stored.
        /// </summary>
        private const string XmlLangPropertyValueName = "XmlLang";

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<Folder> GetFolderObject { get; set; }
        private IConfigurationSettings _settings = null;
        /// <summary>
        /// Cached on first read from Submission.Settings; a null result is fetched again on the
        /// next read.
        /// </summary>
        public IConfigurationSettings Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = Submission.Settings;
                }
                return _settings;
            }
        }
        [Dependency]
        public Func<Property> GetPropertyCommon { get; set; }

        public NodeExtension() { }

        public NodeExtension(IFolderObject rawFolder, ISubmissionBase submission) : base(rawFolder, submission) { }

        public override ILeafObject CreateLeaf(ILeafElement leaf, IDirectory submissionFolder, DocumentType targetDocumentType, NextVersion targetVersion)
        {
            IDmsRendition dmsRendition = null;
            // The login user is set from settings before any DMS folder or rendition calls below.
            ServiceHelper.Value.LoginService.User = Settings.User;
            ILeafObject newLeafObject = this.CreateLeafObjectInstance();


            // Deleted leaves get no folder or rendition, so their DmsRendition stays null.
            if (leaf.Operation != Operation.DELETE)
            {
                IDirectory submission = null;
                // With SkipDmsOperation the caller's submissionFolder is used; otherwise the
                // node's own SubmissionFolder is used. Either one being null leaves submission
                // null.
                if (SkipDmsOperation)
                    submission = submissionFolder == null ? null : leaf.CreateDmsFolder(submissionFolder);
                else
                    submission = SubmissionFolder == null ? null : leaf.CreateDmsFolder(SubmissionFolder);
                // A rendition is still created when submission is null; such leaves are then
                // marked as unmanaged.
                dmsRendition = GetFolderObject().CreateFileObject(leaf, submission, targetDocumentType, targetVersion);

                if (submission == null)
                    newLeafObject.FileLocator = FileLocator.Unmanaged;
            }

            newLeafObject.DmsRendition = dmsRendition;
            // Handle is the node the leaf is parented to and is later inserted into.
            newLeafObject.ParentFolder = Handle;
            newLeafObject.Operation = leaf.Operation;
            newLeafObject.SortOrder = leaf.SortOrder;
            newLeafObject.LeafID = leaf.Id;
            newLeafObject.Checksum = leaf.Checksum;

            bool isFixedRefenrence = false;
            // Only export jobs in the JP region can rewrite the href; in every other case the
            // element's href is copied unchanged below.
            if (Settings.Job != null && Settings.Job.JobType == JobQueueType.Export && Settings.RegionalName == "JP")
            {
                if (string.IsNullOrEmpty(leaf.HRefToSubmission))
                {
                    isFixedRefenrence = false;
                }
                else
                {
                    string originalHref = leaf.HRefToSubmission;
                    // Takes the first of /m1/ to /m5/ that is found, checked in that order. For
                    // example, "../0003/m1/jp/a.pdf" gives position 7, and the HRef becomes
                    // "m1/jp/a.pdf" with the leading slash dropped.
                    int position = originalHref.IndexOf("/m1/") > -1 ? originalHref.IndexOf("/m1/") : (originalHref.IndexOf("/m2/") > -1 ? originalHref.IndexOf("/m2/") : (originalHref.IndexOf("/m3/") > -1 ? originalHref.IndexOf("/m3/") : (originalHref.IndexOf("/m4/") > -1 ? originalHref.IndexOf("/m4/") : (originalHref.IndexOf("/m5/") > -1 ? originalHref.IndexOf("/m5/") : -1))));
                    if (position > -1)
                    {
                        newLeafObject.HRef = originalHref.Substring(position + 1);
                        isFixedRefenrence = true;
                    }
                    else
                    {
                        isFixedRefenrence = false;
                    }
                }
            }

            // Also reached when a JP export href contains no module folder, so the raw href is
            // kept.
            if (!isFixedRefenrence)
            {
                newLeafObject.HRef = leaf.HRefToSubmission;
            }

            // fileName feeds both the title fallback and the audit entries below.
            string fileName = newLeafObject.FileObject == null ? null : newLeafObject.FileObject.Name;

            string title = leaf.Title;
            // A null or empty title falls back to the file name, with invalid XML characters
            // removed and a limit argument of 512. If both are missing, the title stays null or
            // empty.
            if (title == null || title == string.Empty)
            {
                if (fileName != null && fileName != string.Empty)
                {
                    title = FileObjectService.Value.RemoveInvalidXMLCharacters(fileName, 512);
                }
            }

            // Name and Description always receive the same text.
            newLeafObject.Name = newLeafObject.Description = title;

            // Reading leaf.LeafType can throw the DMS FileNotFoundException; the leaf type then
            // defaults to HtmlPDF.
            try
            {
                newLeafObject.LeafType = leaf.LeafType;
            }
            catch (Core.Base.Dms.FileNotFoundException)
            {
                newLeafObject.LeafType = LeafType.HtmlPDF;
            }

            // Inserted leaves start a new lifecycle with origin 0; other operations take the
            // origin of the leaf they modify.
            if (leaf.Operation == Operation.INSERT)
                newLeafObject.LifeCycleOrigin = 0;
            else
            {
                // A failure to resolve the modified file or submission is only logged at info
                // level, and the leaf is still created without an inherited origin.
                try
                {
                    newLeafObject.ModifiedFile = leaf.GetModifiedFileIdPath(Submission.Application);
                    newLeafObject.ModifiedSubmission = leaf.GetModifiedSubmission(Submission.Application);
                    if (newLeafObject.ModifiedLeaf != null)
                        newLeafObject.LifeCycleOrigin = newLeafObject.ModifiedLeaf.LifeCycleOrigin;
                }
                catch (Exception)
                {
                    Log.Info("Cannot get origin leaf of " + newLeafObject.HRef);
                }
            }

            // Only ICH XML leaves carry XmlLang. Any other element type yields null, and then no
            // language property is set.
            var origin = ((leaf as VELTATIA.TRS.eCTD.ICH.Base.Logic.Xml.IchLeaf)?.XmlLang);

            newLeafObject = SetLanguageCode(newLeafObject, origin);
            newLeafObject.InsertDb();
            SetEAEUProperties(newLeafObject, leaf);
            // Two audit entries are written for each leaf, created and then imported, each taking
            // the name, leaf ID and file name as its three arguments.
            Settings.Logger.Log(newLeafObject, "AuditTrail.Leaf.Created.3", new string[] { newLeafObject.Name, newLeafObject.LeafID, fileName });
            Settings.Logger.Log(newLeafObject, "AuditTrail.Leaf.Imported.3", new string[] { newLeafObject.Name, newLeafObject.LeafID, fileName });

            Handle.InsertLeaf(newLeafObject);

            return newLeafObject;
        }

        /// <summary>
        /// Stores the code in the leaf's XmlLang property value, creating and attaching a property
        /// when the leaf has none. A null code leaves the leaf untouched. When
        /// Settings.LanguageCodes has entries, a code that is not among its values is ignored; with
        /// no configured codes, any code is accepted.
        /// </summary>
        public virtual ILeafObject SetLanguageCode(ILeafObject leafObject, string languageCode)
        {
            if (languageCode != null)
            {
                if (Settings.LanguageCodes != null && Settings.LanguageCodes.Count > 0)
                {
                    if (!Settings.LanguageCodes.ContainsValue(languageCode))
                    {
                        return leafObject;
                    }
                }
                bool needUpdate = false;
                var property = leafObject.Property;
                if (property == null)
                {
                    needUpdate = true;
                    property = GetPropertyCommon()
                        .Create(ServiceHelper.Value.LoginService.Service);
                    leafObject.Property = property;
                }

                // An empty code is stored as the literal "[Empty]", so an empty language value
                // stays distinct from having no property at all.
                languageCode = string.Equals(languageCode, string.Empty) ? "[Empty]" : languageCode;
                property.SetValue(XmlLangPropertyValueName, languageCode);
                property.Save();
                // A leaf that already had a property is not updated; only its property is saved.
                if (needUpdate)
                {
                    leafObject.UpdateDb();
                }
            }

            return leafObject;
        }
    }
}
