/*
 * Builds database leaf objects from imported eCTD leaf elements for an ICH folder, putting each
 * leaf's file into the DMS or linking it as an external file. CreateLeaf drives the flow:
 * CreateFileObject supplies a rendition; then href, title, type and lifecycle origin are set.
 * SetLanguageCode applies the leaf's XML language before the row is inserted. SetEAEUProperties
 * then copies header attributes into a property record before the leaf is logged and attached to
 * the folder handle. Both property methods create the property record on demand and update the
 * leaf row only when they created it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.ICH.Base.Logic.Xml;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using Unity;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Base.Model;
using Newtonsoft.Json;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using IProperty = VELTATIA.TRS.Common.Data.Interface.IProperty;
using DmsRendition = VELTATIA.TRS.WCF.DMS.Domain.DmsRendition;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class Folder : VELTATIA.TRS.eCTD.Core.Base.Folder
    {
        #region EAEU CUSTOM
        /// <summary>
        /// Property key under which SetLanguageCode stores the leaf's XML language code.
        /// </summary>
        private const string XmlLangPropertyValueName = "XmlLang";

        /// <summary>
        /// Property keys written by SetEAEUProperties; each is the target of one leaf XML attribute
        /// in the map built there.
        /// </summary>
        private const string FileIndProperty = "FileInd";
        private const string RegDocCodeProperty = "RegDocCode";
        private const string RegDocNameProperty = "RegDocName";
        private const string RegFileCodeProperty = "RegFileCode";
        private const string ValidityDateProperty = "ValidityDate";
        private const string BusEntityNameProperty = "BusEntityName";
        private const string AnyDetailsProperty = "AnyDetails";
        private const string RegFileNameProperty = "RegFileName";
        private const string CreationDateProperty = "CreationDate";
        private const string AttEnumTextProperty = "AttEnumText";

        private const string DocIdProperty = "DocId";
        private const string DocNameProperty = "DocName";

        /// <summary>
        /// Leaf XML attribute names in PascalCase. SetEAEUProperties lowers the first letter before
        /// reading, so RegistrationFileIndicator is read as registrationFileIndicator.
        /// </summary>
        private const string RegistrationFileIndicator = "RegistrationFileIndicator";
        private const string DocId = "DocId";
        private const string DocName = "DocName";
        private const string DrugRegistrationDocCode = "DrugRegistrationDocCode";
        private const string DrugRegistrationDocName = "DrugRegistrationDocName";
        private const string DrugRegistrationFileCode = "DrugRegistrationFileCode";
        private const string DrugRegistrationFileName = "DrugRegistrationFileName";
        private const string DocCreationDate = "DocCreationDate";
        private const string DocValidityDate = "DocValidityDate";
        private const string BusinessEntityName = "BusinessEntityName";
        private const string DrugAttributeEnumText = "DrugAttributeEnumText";
        private const string AnyDetails = "AnyDetails";

        /// <summary>
        /// DocumentDescription is both an attribute name and its own property key; its value is
        /// parsed as JSON rather than stored as text.
        /// </summary>
        private const string DocumentDescription = "DocumentDescription";
        /// <summary>
        /// AttKindName values whose entries are filtered from the document description when the
        /// binaryMode attribute is absent or empty.
        /// </summary>
        private const string Checksumm = "CHECKSUMM";
        private const string CheckAlg = "CHECK_ALG";
        private const string BinaryMode = "binaryMode";

        // For Additional header parsing
        private const string ActiveSubstanceName = "ActiveSubstanceName";
        private const string AuxiliarySubstanceName = "AuxiliarySubstanceName";
        private const string DrugProductName = "DrugProductName";
        private const string IndicationText = "IndicationText";
        private const string ManufacturerName = "ManufacturerName";

        /// <summary>
        /// Factory for new property records; called only when a leaf has no property yet.
        /// </summary>
        [Dependency]
        public Func<Property> GetPropertyCommon { get; set; }

        /// <summary>
        /// Factory for the service that saves the parsed document description entries.
        /// </summary>
        [Dependency]
        public Func<ILeafProperty> LeafPropertyFunc { get; set; }
        /// <summary>
        /// Read from Submission.Settings on first access and cached; a null result is fetched again
        /// on the next read.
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
        private IConfigurationSettings _settings = null;


        #endregion


        public Folder()
            : base()
        {
        }
        
        public Folder(IFolderObject rawFolder, ISubmissionBase submission)
            : base(rawFolder, submission)
        {

        }

        /// <summary>
        /// Creates, stores and attaches one leaf object for the given element and returns it. A
        /// file object is created only when the operation is not None.
        /// </summary>
        public override ILeafObject CreateLeaf(ILeafElement leaf, IDirectory submissionFolder, DocumentType targetDocumentType, NextVersion targetVersion)
        {
            IDmsRendition f = null;
            // Sets the login service user from settings before the DMS and property calls below.
            ServiceHelper.Value.LoginService.User = Settings.User;
            ILeafObject n = CreateLeafObjectInstance();
            if (leaf.Operation != Operation.None)
            {
                IDirectory folder = null;
                // With SkipDmsOperation the folder comes from the submissionFolder argument,
                // otherwise from the SubmissionFolder property. Either way, a null source yields a
                // null folder.
                if (SkipDmsOperation)
                    folder = submissionFolder == null ? null : leaf.CreateDmsFolder(submissionFolder);
                else
                    folder = SubmissionFolder == null ? null : leaf.CreateDmsFolder(SubmissionFolder);
                f = CreateFileObject(leaf, folder, targetDocumentType, targetVersion);
                // A null folder means CreateFileObject took the link path instead of the DMS copy,
                // so the leaf is marked as an external file.
                if (folder == null)
                    n.FileLocator = FileLocator.ExternalFile;
            }
            n.DmsRendition = f;
            n.ParentFolder = Handle;
            n.Operation = leaf.Operation;
            n.SortOrder = leaf.SortOrder;
            n.LeafID = leaf.Id;
            n.Checksum = leaf.Checksum;
            n.HRef = leaf.HRefToSubmission;

            bool hasSuffixI = false;
            // Only for single-item import in the JP region, the href is cut to start at a module
            // folder. For example ../0001/m1/jp/a.pdf becomes m1/jp/a.pdf.
            if (Settings.Job != null && Settings.Job.JobType == JobQueueType.ImportSingle && Settings.RegionalName == "JP" ) // FORJapanUpdate
            {
                if (String.IsNullOrEmpty(leaf.HRefToSubmission))
                {
                    hasSuffixI = false;
                }
                else
                {
                    string href = leaf.HRefToSubmission;

                    // Modules are checked by number, not by position: an href containing both /m3/
                    // and /m1/ is cut at /m1/. No module folder gives -1.
                    int n_idx = ((href.IndexOf("/m1/") > -1) ? href.IndexOf("/m1/") : ((href.IndexOf("/m2/") > -1) ? href.IndexOf("/m2/") : ((href.IndexOf("/m3/") > -1) ? href.IndexOf("/m3/") : ((href.IndexOf("/m4/") > -1) ? href.IndexOf("/m4/") : ((href.IndexOf("/m5/") > -1) ? href.IndexOf("/m5/") : -1)))));
                    if (n_idx > -1)
                    {
                        // Adding 1 drops the leading slash so the result begins with the module
                        // name.
                        n.HRef = href.Substring(n_idx + 1);
                        hasSuffixI = true;
                    }
                    else
                    {
                        hasSuffixI = false;
                    }
                }
            }
            // In every other case the submission-relative href is kept.
            if(!hasSuffixI)
            {
                n.HRef = leaf.HRefToSubmission;
            }

            // The file name is null when no file object was created; it is also passed to the
            // audit entries below.
            string name = n.FileObject?.Name;
            string title = leaf.Title;
            // An empty title falls back to the file name, cleaned by RemoveInvalidXMLCharacters
            // with a limit argument of 512. If both are empty, the title stays empty.
            if (string.IsNullOrEmpty(title))
            {
                if (name != null && name != string.Empty)
                {
                    title = FileObjectService.Value.RemoveInvalidXMLCharacters(name, 512);
                }
            }
            // Name and description get the same title.
            n.Name = n.Description = title;

            // Reading the leaf type can throw when the file is unreachable. The leaf then becomes
            // LeafType.Other instead of aborting the import.
            try
            {
                n.LeafType = leaf.LeafType;
            }
            catch (Exception ex)
            {
                Log.Debug("The file is not reachable", ex);
                n.LeafType = LeafType.Other;
            }

            // A new leaf starts its lifecycle with origin 0; other operations inherit the origin
            // of the leaf they modify.
            if (leaf.Operation == Operation.New)
                n.LifeCycleOrigin = 0;
            else
            {
                // If resolving the modified file, submission or leaf fails, the leaf keeps its
                // default origin and only an info message is logged.
                try
                {
                    n.ModifiedFile = leaf.GetModifiedFileIdPath(Submission.Application);
                    n.ModifiedSubmission = leaf.GetModifiedSubmission(Submission.Application);
                    ILeafObject ormod = n.ModifiedLeaf;
                    if (ormod != null)
                        n.LifeCycleOrigin = ormod.LifeCycleOrigin;
                }
                catch (Exception)
                {
                    Log.Info("Cannot get origin leaf of " + n.HRef);
                }
            }

            // Only IchLeaf elements supply XmlLang. For any other element the code is null and
            // SetLanguageCode returns the leaf unchanged.
            IchLeaf ichleaf = leaf as IchLeaf;
            string languageCode = ichleaf?.XmlLang;
            n = SetLanguageCode(n, languageCode);

            // Update n in database
            n.InsertDb();
            // EAEU properties are set after the insert; when a property record is created there,
            // the leaf row is updated again.
            SetEAEUProperties(n, leaf);
            // Two audit entries, created and imported, are written for the same leaf with its
            // name, leaf id and file name.
            Settings.Logger.Log(n, $"AuditTrail.Leaf.Created.3", n.Name, n.LeafID, name);
            Settings.Logger.Log(n, $"AuditTrail.Leaf.Imported.3", n.Name, n.LeafID, name);
            Handle.InsertLeaf(n);
            return n;
        }

        /// <summary>
        /// add leaf Header to properties. 
        /// </summary>
        /// <param name="leafObject"></param>
        /// <param name="leaf"></param>
        public void SetEAEUProperties(ILeafObject leafObject, ILeafElement leaf)
        {
            // hasProperty decides whether the property is saved at the end; hasNewProperty decides
            // whether the leaf row must also be updated.
            bool hasProperty = false;
            bool hasNewProperty = false;
            IProperty property = leafObject?.Property;
            System.Xml.XmlElement leafXmlElement = leaf?.XmlElement?.Handle;
            // A missing leaf XML element ends the method before any property is touched.
            if (leafXmlElement == null)
                return;
            // Attributes are read in this order. Each name must also be a key of the map below, or
            // the lookup inside the loop throws.
            List<string> leafXmlProperties = new List<string>{ RegistrationFileIndicator, DocId, DocName, DrugRegistrationDocCode, DrugRegistrationDocName,DrugRegistrationFileCode,
                DrugRegistrationFileName, DocCreationDate, DocValidityDate, BusinessEntityName, DrugAttributeEnumText, AnyDetails, DocumentDescription,ActiveSubstanceName,AuxiliarySubstanceName,DrugProductName,IndicationText,ManufacturerName};
            // Maps each attribute to its property key, for example DrugRegistrationDocCode to
            // RegDocCode. DocId, DocName, AnyDetails, DocumentDescription and the substance,
            // product, indication and manufacturer names keep their own names.
            Dictionary<string, string> detailHeaderPropertyNames = new Dictionary<string, string>()
            {
                [RegistrationFileIndicator] = FileIndProperty,
                [DocId] = DocIdProperty,
                [DocName] = DocNameProperty,
                [DrugRegistrationDocCode] = RegDocCodeProperty,
                [DrugRegistrationDocName] = RegDocNameProperty,
                [DrugRegistrationFileCode] = RegFileCodeProperty,
                [DrugRegistrationFileName] = RegFileNameProperty,
                [DocCreationDate] = CreationDateProperty,
                [DocValidityDate] = ValidityDateProperty,
                [BusinessEntityName] = BusEntityNameProperty,
                [DrugAttributeEnumText] = AttEnumTextProperty,
                [AnyDetails] = AnyDetailsProperty,
                [DocumentDescription] = DocumentDescription,
                [ActiveSubstanceName] = ActiveSubstanceName,
                [AuxiliarySubstanceName] = AuxiliarySubstanceName,
                [DrugProductName] = DrugProductName,
                [IndicationText] = IndicationText,
                [ManufacturerName] = ManufacturerName
            };
            foreach (string propertyName in leafXmlProperties)
            {
                // The attribute name starts lower case, so DocCreationDate is read as
                // docCreationDate.
                string eaeuPropertyname = char.ToLowerInvariant(propertyName[0]) + propertyName.Substring(1);

                string attributeValue = leafXmlElement.GetAttribute(eaeuPropertyname);
                // DocName keeps only the file-name part, so dir/sub/report.pdf becomes report.pdf.
                if (propertyName == "DocName")
                    attributeValue = System.IO.Path.GetFileName(attributeValue);
                if (attributeValue != null)
                {
                    hasProperty = true;
                    // The property record is created on the first attribute that is stored and
                    // reused for the rest.
                    if (property == null)
                    {
                        hasNewProperty = true;
                        property = GetPropertyCommon().Create(ServiceHelper.Value.LoginService.Service);
                        leafObject.Property = property;
                    }
                    // DocumentDescription holds a JSON array of EAEUProperties entries, saved as
                    // document details instead of a single value.
                    if (detailHeaderPropertyNames[propertyName].Equals(DocumentDescription))
                    {
                        try
                        {
                            IList<object> list = new List<object>();
                            list = JsonConvert.DeserializeObject<EAEUProperties[]>(attributeValue);
                            if (list != null)
                            {
                                foreach (EAEUProperties element in list)
                                {
                                    // Entries of kind code 05 get the leaf's xlinkHref as their
                                    // text, replacing what the JSON held.
                                    if (element.AttKindEnumCode == "05")
                                    {
                                        element.AttEnumText = leafObject.xlinkHref;
                                    }
                                }
                            }
                            if (list != null)
                            {
                                // binaryMode is false
                                if (string.IsNullOrEmpty(leafXmlElement.GetAttribute(BinaryMode)))
                                {
                                    var targets = new HashSet<string>
                                    {
                                        Checksumm, CheckAlg
                                    };
                                    var removedOnce = new HashSet<string>();
                                    // Drops only the first entry of each target kind: Add succeeds
                                    // the first time a name is seen, which filters that entry out,
                                    // and fails afterwards, which keeps it. [CHECKSUMM, X,
                                    // CHECKSUMM] becomes [X, CHECKSUMM], and a lone CHECK_ALG is
                                    // removed.
                                    list = list.Where(p =>!targets.Contains((p as EAEUProperties).AttKindName) || !removedOnce.Add((p as EAEUProperties).AttKindName)).ToList();
                                }
                                // The filtered entries are saved as one detail list on the
                                // property record.
                                LeafPropertyFunc().SaveDocumentDetail(property, list.ToList());
                            }
                        }
                        catch (Exception ex)
                        {
                            // Invalid JSON or a failed save is only logged; the remaining
                            // attributes are still processed.
                            Log.Error(ex);
                        }
                    }
                    else
                    {
                        // Every other attribute is stored as text under its mapped key.
                        property.SetValue(detailHeaderPropertyNames[propertyName], attributeValue);
                    }
                }
            }
            // The property is saved once after all attributes; the leaf row is updated only if the
            // record was created in this call.
            if(hasProperty)
            {
                property.Save();
                if(hasNewProperty)
                {
                    leafObject.UpdateDb();
                }
            }
        }

        /// <summary>
        /// Returns the leaf's rendition, or null when it cannot be created. With a folder, the file
        /// goes into the DMS: skip mode records only metadata, otherwise the file is copied
        /// server-side or uploaded from its local copy. Without a folder, a link to the existing
        /// DMS file is returned.
        /// </summary>
        public virtual IDmsRendition CreateFileObject(ILeafElement leaf, IDirectory folder, DocumentType targetDocumentType, NextVersion targetVersion)
        {
            if (folder != null)
            {
                ContentTypeUtils contentTypeUtils = new ContentTypeUtils();

                IDmsDocument document = CreateDmsDocumentInstance();
                // The new document is bound to the folder's volume driver and volume name.
                document.Dms = folder.Volume.Driver.Name;
                document.Volume = folder.Volume.Name;

                try
                {
                    IDmsVersion version = CreateDmsVersionInstance(document);
                    IDmsRendition rendition = CreateDmsRenditionInstance(version);
                    // Skip mode records the target path and saves the rendition without reading or
                    // copying the file. The version label is fixed to CURRENT.
                    if (SkipDmsOperation)
                    {
                        rendition.ContentType = contentTypeUtils.ToString(folder.Volume.GetContentType(leaf.Extension));
                        rendition.IsPrimaryRendition = true;
                        IDirectoryPath p = folder.Path;
                        IFilePath targetpath = p.Combine(leaf.DmsFilePath.Name, true, targetDocumentType, null);
                        document.InitialID = targetpath.FullNameWithoutVolume;
                        document.ReferencePath = targetpath.FullName;
                        document.CreationDate = DateTime.Now;
                        version.VersionLabel = "CURRENT";

                        rendition.Save();

                        return rendition;
                    }
                    else
                    {
                        DmsFile file = null;
                        // A source file that does not exist only logs an import warning, and the
                        // method returns null.
                        if (FileService.Value.Exist(leaf.Settings, leaf.DmsFilePath))
                        {
                            IFile dmsfile = leaf.OpenDmsFile();

                            //If it's not HasLocalCopy, use server-side copy
                            if (!dmsfile.HasLocalCopy)
                            {
                                IDirectoryPath p = folder.Path;
                                IFilePath targetpath = p.Combine(leaf.DmsFilePath.Name, true, targetDocumentType, null);
                                // The copy is placed under the leaf's file name in the target
                                // folder. The new rendition's file record is then read back for
                                // the document metadata.
                                DmsRendition newRendition = dmsfile.CopyTo(targetpath, targetDocumentType, targetVersion);

                                rendition.ContentType = contentTypeUtils.ToString(newRendition.ContentType);
                                rendition.IsPrimaryRendition = newRendition.IsPrimary;

                                using (IDmsMetaRepository rep = ServiceHelper.Value.GetDmsMetaRepository())
                                {
                                    file = rep.RenditionGetFile(newRendition);
                                }
                            }
                            else
                            {
                                // With a local copy, the file is uploaded as a stream into the
                                // folder.
                                var name = dmsfile.Name;

                                using (IDmsMetaRepository rep = ServiceHelper.Value.GetDmsMetaRepository())
                                {
                                    // The content type is looked up by file name on the target
                                    // volume.
                                    ContentType contentType = rep.VolumeGetContentType(folder.Volume.Handle, leaf.DmsFilePath.Name);

                                    DmsRendition rendition2 = null;
                                    using (var stream = dmsfile.LocalCopy.OpenRead())
                                    {
                                        rendition2 = rep.FolderCreateRenditionWithStream(folder.Handle, stream, name, targetDocumentType, targetVersion);
                                        // A null rendition leaves file null, so the document and
                                        // version fields below are set to null.
                                        if (rendition2 != null)
                                        {
                                            file = rep.RenditionGetFile(rendition2);
                                        }
                                    }

                                    rendition.IsPrimaryRendition = rendition2?.IsPrimary;
                                    rendition.ContentType = contentTypeUtils.ToString(contentType);
                                    // The local copy is purged after its stream is closed, also
                                    // when no rendition was created.
                                    dmsfile.Purge(forcibly: true);
                                }
                            }

                            // Document and version metadata come from the stored file record;
                            // ReferencePath takes the first of its full names.
                            document.InitialID = file?.InitialID;
                            document.ReferencePath = file?.FullNames[0];
                            document.CreationDate = file?.CreationTime;
                            document.Name = file?.Name;
                            version.VersionLabel = file?.VersionLabel;
                            version.VersionId = file?.NativeObjectID;

                            rendition.Save();

                            return rendition;
                        }
                        else
                        {
                            Settings.Logger.ImportWarning(Submission, "Warning.Import.File.NotExist.1", leaf.DmsFilePath.FullName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the DMS branch is logged as a warning and yields null, so the
                    // leaf is created without a file.
                    Log.Warn("Error in creaing DMS file for \"" + leaf.DmsFilePath.FullName + "\".", ex);
                }
                return null;
            }
            else
            {
                try
                {
                    // Without a target folder, the existing DMS file is only linked. A missing
                    // file or an exception logs the same import warning and returns null.
                    IFile dmsfile = leaf.OpenDmsFile();
                    if (dmsfile != null)
                        return dmsfile.CreateLink();
                    else
                        Settings.Logger.ImportWarning(Submission, "Warning.Import.File.NotExist.1", leaf.DmsFilePath.FullName);
                }
                catch (Exception ex)
                {
                    Settings.Logger.ImportWarning(Submission, "Warning.Import.File.NotExist.1", leaf.DmsFilePath.FullName);
                    Log.Debug("Warning.Import.File.NotExist.1", ex);
                }
                return null;
            }
        }

        /// <summary>
        /// Stores the language code as the leaf's XmlLang property and returns the same leaf. A
        /// null code changes nothing.
        /// </summary>
        public virtual ILeafObject SetLanguageCode(ILeafObject leafObject, string languageCode)
        {
            if (languageCode != null)
            {
                // A null or empty set of configured language codes accepts any code. Otherwise a
                // code not among the set's values is ignored and the leaf is returned untouched.
                if (!(Settings.LanguageCodes == null || Settings.LanguageCodes.Count <= 0 || Settings.LanguageCodes.ContainsValue(languageCode)))
                {
                    return leafObject;
                }

                bool hasNewProperty = false;
                IProperty property = leafObject.Property;
                if (property == null)
                {
                    hasNewProperty = true;
                    property = GetPropertyCommon().Create(ServiceHelper.Value.LoginService.Service);
                    leafObject.Property = property;
                }
                // An empty code is stored as the text [Empty] rather than an empty string.
                languageCode = string.Equals(languageCode, string.Empty) ? "[Empty]" : languageCode;
                property.SetValue(XmlLangPropertyValueName, languageCode);
                property.Save();

                // The leaf row is updated only when the property record was created here.
                if (hasNewProperty)
                {
                    leafObject.UpdateDb();
                }
            }
            return leafObject;
        }

        /// <summary>
        /// Logger named after the declaring class.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
