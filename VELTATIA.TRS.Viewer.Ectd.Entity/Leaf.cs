/*
 * Models one eCTD leaf entry of a submission. Its raw XML attributes are kept in EctdAttributes
 * and read back through keyed properties such as Operation, XlinkHref, LeafId and ModifiedFile.
 * FullPath builds the leaf's file location from the href, the owning Submission's path, the leaf's
 * own SequenceNumber and the regional flags, and FileVdPath, FileUncPath and the Reference*
 * properties derive from it. IsReferenceLeaf works out once per instance whether the leaf points
 * outside its own dossier, sequence, module or tree position, then caches the answer. The modified
 * and prior properties take the replaced leaf's id and sequence from the modified-file attribute
 * unless they are set explicitly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using WinPath = VELTATIA.TRS.Common.Win.IO.Path;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    /// <summary>
    /// With IsReference the data contract serializer writes a shared Leaf once and refers to it
    /// elsewhere, so object identity survives a round trip.
    /// </summary>
    [DataContract(IsReference = true)]
    public class Leaf : Content
    {
        private static ILog _log = LogManager.GetLogger(typeof(Leaf));
        /// <summary>
        /// Static, so it is shared by every Leaf: the configuration switch is read on first use and
        /// then reused for the rest of the process, and changing the setting later has no effect.
        /// </summary>
        private static bool? _supportCrossReference;

        /// <summary>
        /// Explicit overrides for PriorLeafId and PriorLeafSequence; while they are empty, those
        /// properties fall back to the values derived from ModifiedFile.
        /// </summary>
        private string _priorLeafId;
        private string _priorLeafSequence;

        /// <summary>
        /// _isRegional and _isInprogress choose FullPath's layout: only a regional leaf that is not
        /// in progress is placed under m1\&lt;region&gt;.
        /// </summary>
        [DataMember]
        protected bool _isRegional;

        [DataMember]
        protected bool _isInprogress;

        /// <summary>
        /// Cache for IsReferenceLeaf, where null means not yet computed; the property setter writes
        /// it directly and so overrides the computed answer.
        /// </summary>
        private bool? isUpdateReference;
        private string referenceSequence = null;
        private string referenceDossier = null;
        private string referenceModule = null;
        /// <summary>
        /// Empty until set or, for _modifiedFile, until it is filled from the modified-file
        /// attribute on first read.
        /// </summary>
        private string _modifiedFile = string.Empty;
        private string _modifiedLeafSequence = string.Empty;

        public Leaf()
        {
        }

        /// <summary>
        /// Only this constructor creates EctdAttributes, and a leaf built here starts with the
        /// Archived status.
        /// </summary>
        public Leaf(Submission sub, bool isRegional, bool isInprogress = false)
            : base(sub)
        {
            EctdAttributes = new Dictionary<string, string>();
            _isRegional = isRegional;
            _isInprogress = isInprogress;
            LeafStatus = LeafEctdStatus.Archived;
        }

        private bool SupportCrossReference
        {
            get
            {
                if (!_supportCrossReference.HasValue)
                {
                    // GetConfigValue is given true as the fallback value for the
                    // SupportCrossReference setting.
                    _supportCrossReference = ViewerAppSettings.GetConfigValue<bool>("SupportCrossReference", true);
                }
                return _supportCrossReference.Value;
            }
        }

        [DataMember]
        public virtual LeafTypes LeafType { get; set; } = LeafTypes.Document;

        [DataMember]
        public Dictionary<string, string> EctdAttributes { get; set; }

        [DataMember]
        public bool IsUnArchived { get; set; }

        [DataMember]
        public ReferenceSource ReferenceSource { get; set; }

        [DataMember]
        public LeafEctdStatus LeafStatus { get; set; }

        /// <summary>
        /// True when the leaf points to a document of another dossier, sequence, module or tree position.
        /// </summary>
        [DataMember]
        public virtual bool IsReferenceLeaf
        {
            get
            {
                // This check runs before the cache and is never cached: with cross-reference
                // support off, or with an operation of exactly "delete" (case-sensitive), the leaf
                // is not a reference.
                if (!SupportCrossReference || (!string.IsNullOrEmpty(Operation) && Operation.Equals("delete")))
                    return false;

                if (isUpdateReference.HasValue)
                    return isUpdateReference.Value;

                // From here on the answer is stored, so the checks below run at most once per
                // instance unless the setter resets it; false stands when none of them fires.
                isUpdateReference = false;

                // Normalises the href to a backslash path, trims leading dots and slashes and adds
                // one leading backslash, so "../0001/m2/a.pdf" becomes "\0001\m2\a.pdf" before the
                // dossier parser sees it.
                var leafPath = !string.IsNullOrEmpty(XlinkHref) ? "\\" + XlinkHref.Replace('/', '\\').TrimStart('.', '\\') : "";
                var dossierInfo = StringHelper.ParseDossierInformation(leafPath, false);
                // A href that names a dossier other than the submission's application makes the
                // leaf a cross-dossier reference.
                if (dossierInfo != null && dossierInfo.Success && dossierInfo.DossierName != Submission.ApplicationName)
                {
                    isUpdateReference = true;
                    return true;
                }

                var sequenceInfo = StringHelper.ParseSequenceInformation(XlinkHref.Replace('/', '\\'), false);
                // A href that names a sequence other than the leaf's own SequenceNumber makes it a
                // cross-sequence reference.
                if (sequenceInfo != null && sequenceInfo.Success && sequenceInfo.Sequence != SequenceNumber)
                {
                    isUpdateReference = true;
                    return true;
                }

                var moduleInfo = StringHelper.ParseModuleInformation(FullPath);
                // Module is lower-cased before the compare while the parsed module is used as it
                // is, so a match needs the parsed name in lower case.
                if (moduleInfo != null && moduleInfo.Success && !string.IsNullOrEmpty(moduleInfo.Module) && !Module.ToLower().Equals(moduleInfo.Module))
                {
                    isUpdateReference = true;
                    return true;
                }

                if (Submission == null)
                    return false;

                // Last check: whether the href is recorded in Submission.XHrefsReferences, the
                // list of tree locations that use it.
                if (Submission.XHrefsReferences.ContainsKey(XlinkHref))
                {
                    var references = Submission.XHrefsReferences[XlinkHref];
                    if (!string.IsNullOrEmpty(FolderNodePath))
                    {
                        // When a folder node path is known, the leaf is a reference if its file's
                        // directory differs from that folder, ignoring case.
                        isUpdateReference = !Path.GetDirectoryName(FullPath).Equals(FolderNodePath, StringComparison.OrdinalIgnoreCase);
                        return isUpdateReference.Value;
                    }

                    // Otherwise the first recorded location for the href counts as the original,
                    // and a leaf at any other tree path plus id is a reference to it.
                    if (references.Count > 0 && references[0] != TreeParentFullPath + LeafId)
                    {
                        isUpdateReference = true;
                        return true;
                    }
                }

                return isUpdateReference.Value;
            }
            set
            {
                isUpdateReference = value;
            }
        }

        [DataMember]
        public virtual string ReferenceSequence
        {
            get
            {
                // Recomputed on every read from FileVdPath, replacing whatever the setter stored;
                // it is empty when the path holds no dossier information.
                referenceSequence = string.Empty;
                var dossierInfo = StringHelper.ParseDossierInformation(FileVdPath, false);
                if (dossierInfo != null && dossierInfo.Success)
                {
                    referenceSequence = dossierInfo.Sequence;
                }
                return referenceSequence;
            }
            set { referenceSequence = value; }
        }

        [DataMember]
        public virtual string ReferenceDossier
        {
            get
            {
                // A non-empty result is cached, while an empty one is parsed again on the next
                // read; unlike the other Reference* properties this one parses FullPath, not
                // FileVdPath.
                if (!string.IsNullOrEmpty(referenceDossier))
                    return referenceDossier;

                referenceDossier = "";
                var dossierInfo = StringHelper.ParseDossierInformation(FullPath, false);
                if (dossierInfo != null && dossierInfo.Success)
                {
                    referenceDossier = dossierInfo.DossierName;
                }
                return referenceDossier;
            }
            set { referenceDossier = value; }
        }

        public virtual string ReferenceModule
        {
            get
            {
                // Cached once non-empty, like ReferenceDossier, but parsed from FileVdPath.
                if (!string.IsNullOrEmpty(referenceModule))
                    return referenceModule;

                referenceModule = "";
                var dossierInfo = StringHelper.ParseDossierInformation(FileVdPath, false);
                if (dossierInfo != null && dossierInfo.Success)
                {
                    referenceModule = dossierInfo.Module;
                }
                return referenceModule;
            }
            set { referenceModule = value; }
        }

        [DataMember]
        public long ReferenceSubmissionKey { get; set; }

        public string Operation
        {
            get
            {
                // Attribute keys match exactly and case-sensitively; a missing key gives a default
                // pair whose null value becomes empty, and the readers below work the same way.
                var attribute = EctdAttributes.FirstOrDefault(atrribute => atrribute.Key == "operation");
                return string.IsNullOrEmpty(attribute.Value) ? string.Empty : attribute.Value;
            }
        }

        public string XlinkHref
        {
            get
            {
                var attribute = EctdAttributes.FirstOrDefault(atrribute => atrribute.Key == "xlink:href");
                return string.IsNullOrEmpty(attribute.Value) ? string.Empty : attribute.Value;
            }
        }

        public string LeafName
        {
            get
            {
                // Takes the href's file name without its extension, so "m3/32/spec.pdf" gives
                // "spec".
                return !string.IsNullOrEmpty(XlinkHref) ? Path.GetFileNameWithoutExtension(XlinkHref) : string.Empty;
            }
        }

        public string Checksum
        {
            get
            {
                var attribute = EctdAttributes.FirstOrDefault(atrribute => atrribute.Key == "checksum");
                return string.IsNullOrEmpty(attribute.Value) ? string.Empty : attribute.Value;
            }
        }

        public string LeafId
        {
            get
            {
                var attribute = EctdAttributes.FirstOrDefault(atrribute => atrribute.Key == "ID");
                return string.IsNullOrEmpty(attribute.Value) ? string.Empty : attribute.Value;
            }
        }

        public string Version
        {
            get
            {
                var attribute = EctdAttributes.FirstOrDefault(atrribute => atrribute.Key == "version");
                return string.IsNullOrEmpty(attribute.Value) ? string.Empty : attribute.Value;
            }
        }

        [DataMember]
        public string ModifiedFile
        {
            get
            {
                // The attribute is read only while the cache is empty, so a value set through the
                // setter wins over the attribute.
                if (string.IsNullOrEmpty(_modifiedFile))
                {
                    var attribute = EctdAttributes.FirstOrDefault(atrribute => atrribute.Key == "modified-file");
                    _modifiedFile = string.IsNullOrEmpty(attribute.Value) ? string.Empty : attribute.Value;
                }
                return _modifiedFile;
            }
            set { _modifiedFile = value; }
        }

        [DataMember]
        public virtual string FullPath
        {
            get
            {
                var relativePath = XlinkHref;
                // In a submission that is not NonPrimary, a leaf of another sequence is reached
                // through a sibling folder: for submission 0003, leaf sequence 0001 and href
                // "m2/a.pdf", the relative path becomes "..\0001\m2/a.pdf".
                if (Submission.GroupedSubmissionType != GroupedSubmissionType.NonPrimary && SequenceNumber != Submission.SequenceNumber)
                {
                    relativePath = "..\\" + SequenceNumber + "\\" + relativePath;
                }

                var submissionPath = Submission.SubmissionPath;
                // For the vault archive type whose repository is flagged NonHierarchyStructure,
                // the leaf's sequence folder is added under the submission path.
                var nonHierarchyStructure = Submission.Dossier.ArchiveType == "TortenexVault"
                    && Submission.Dossier.Repository != null
                    && Submission.Dossier.Repository.NonHierarchyStructure.HasValue
                    && Submission.Dossier.Repository.NonHierarchyStructure.Value;
                if (nonHierarchyStructure)
                {
                    submissionPath = Submission.SubmissionPath + "\\" + SequenceNumber;
                }

                string fullPath;
                // Regional leaves of a submission that is not in progress sit under m1\<region
                // name in lower case>, and region "ba" is mapped onto the eu folder.
                if (_isRegional && !_isInprogress)
                {
                    fullPath = Path.Combine(submissionPath, string.Format("m1\\{0}\\{1}", Submission.RegionInformation.RegionName.ToLower(), relativePath));
                    if (Submission.RegionInformation.RegionName.ToLower() == "ba")
                    {
                        fullPath = Path.Combine(submissionPath, string.Format("m1\\{0}\\{1}", "eu", relativePath));
                    }
                }
                else
                {
                    fullPath = Path.Combine(submissionPath, relativePath);
                }

                // The combined path goes through WinPath.ResolveRelativePaths, then any remaining
                // forward slashes, such as those from the href, become backslashes.
                return WinPath.ResolveRelativePaths(fullPath).Replace("/", "\\");
            }
        }

        [DataMember]
        public virtual string FileVdPath
        {
            // Virtual path under ./Cache built by PathUtil.GetVDPath from FullPath;
            // NodeContentDictionary.GetLeafContentByLeafPath searches this value.
            get { return Path.Combine("./Cache\\", PathUtil.GetVDPath(FullPath)); }
        }

        [DataMember]
        public virtual string FileUncPath
        {
            get { return PathUtil.GetUncPath(FullPath); }
        }

        [DataMember]
        public string SequenceNumber { get; set; }

        public bool IsExpand { get; set; }

        public virtual string ModifiedLeafId
        {
            get
            {
                // Takes the text after the last '#', so "../0001/index.xml#n42" gives "n42"; with
                // no '#', LastIndexOf returns -1 and the whole value comes back. The setter throws
                // its value away.
                var modifiedFile = ModifiedFile;
                if (string.IsNullOrEmpty(modifiedFile))
                    return string.Empty;

                return modifiedFile.Substring(modifiedFile.LastIndexOf('#') + 1);
            }
            set { }
        }

        [DataMember]
        public string ModifiedLeafSequence
        {
            get
            {
                // A sequence set explicitly wins over the one derived from ModifiedFile.
                if (!string.IsNullOrEmpty(_modifiedLeafSequence))
                    return _modifiedLeafSequence;

                var modifiedFile = ModifiedFile;
                if (string.IsNullOrEmpty(modifiedFile))
                    return string.Empty;

                // Strips "../" until the value no longer starts with it (Replace also removes
                // later occurrences), then takes four characters, so "../../0002/index.xml#id"
                // gives "0002"; if fewer than four characters remain, Substring throws
                // ArgumentOutOfRangeException.
                while (modifiedFile.StartsWith("../"))
                {
                    modifiedFile = modifiedFile.Replace("../", string.Empty);
                }
                return modifiedFile.Substring(0, 4);
            }
            set { _modifiedLeafSequence = value; }
        }

        public string PrimaryModifiedSequence
        {
            get
            {
                // Same derivation as ModifiedLeafSequence, but it ignores any value set on that
                // property.
                var modifiedFile = ModifiedFile;
                if (string.IsNullOrEmpty(modifiedFile))
                    return string.Empty;

                while (modifiedFile.StartsWith("../"))
                {
                    modifiedFile = modifiedFile.Replace("../", string.Empty);
                }
                return modifiedFile.Substring(0, 4);
            }
        }

        [DataMember]
        public string PriorLeafId
        {
            // Falls back to ModifiedLeafId while no prior id has been set; PriorLeafSequence below
            // does the same with ModifiedLeafSequence.
            get { return string.IsNullOrEmpty(_priorLeafId) ? ModifiedLeafId : _priorLeafId; }
            set { _priorLeafId = value; }
        }

        [DataMember]
        public string PriorLeafSequence
        {
            get { return string.IsNullOrEmpty(_priorLeafSequence) ? ModifiedLeafSequence : _priorLeafSequence; }
            set { _priorLeafSequence = value; }
        }

        public Leaf CreateShallowCopy()
        {
            // MemberwiseClone copies fields only, so the copy shares EctdAttributes and every
            // other reference-typed field with this leaf and keeps its cached IsReferenceLeaf
            // answer.
            return (Leaf)MemberwiseClone();
        }

        [DataMember]
        public string Destination { get; set; }

        public long TrsLeafNodeId { get; set; }

        [DataMember]
        public long PrimaryDossierKey { get; set; }

        [DataMember]
        public string PrimarySequenceNumber { get; set; }

        /// <summary>
        /// IsReferenceLeaf compares this with FullPath's directory; while it is empty, that check
        /// is skipped.
        /// </summary>
        public string FolderNodePath { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime EctdModifiedDate { get; set; }
    }
}
