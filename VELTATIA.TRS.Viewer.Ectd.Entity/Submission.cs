/*
 * Holds one submission sequence of a dossier: identifying keys, region, modules, node content, ICH
 * metadata, paths and access settings. It is serialised as a data contract that keeps object
 * references and accepts InvalidRegion as a region type. Properties without DataMember, such as
 * Leafs, XHrefsReferences, NextLeaf and IsProcessed, live only in memory and are left out when
 * serialised. The backbone path properties turn RegionName into file locations, ToValidationModel
 * copies keys and the index path into a SubmissionValidation, and GetMetadataGroup filters the ICH
 * metadata groups by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    [KnownType(typeof(InvalidRegion))]
    public partial class Submission
    {
        [DataMember(EmitDefaultValue = true)]
        public string Description { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public EctdApplication Dossier { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public string RegionName { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public int ConnectionKey { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public DateTime LastModifiedDate { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public int SubmissionKey { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public long DossierKey { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public string ApplicationName { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public string SequenceNumber { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public IRegion RegionInformation { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public List<Modules> ContainModule { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public DateTime CreationDate { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public string IchVersion { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public string IchVersionDescription { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public List<string> TreeNodeTitleList { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public NodeContentDictionary AllNodeContent { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public IchMetadataGroupList IchMetadataGroups { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public ICHMetaData IchMetaData { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public string SubmissionPath { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public bool CanAccess { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public ModulePrivilege ModulePrivilege { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public DateTime LastCachedDate { get; set; }

        [DataMember(EmitDefaultValue = true)]
        public int ErrorCode { get; set; }

        private string _indexObjectId = null;
        [DataMember(EmitDefaultValue = true)]
        public string IndexObjectId
        {
            get { return _indexObjectId; }
            // Null or empty input is stored as null and other input is trimmed, so " ab " is kept
            // as "ab". A whitespace-only value trims to an empty string, not null.
            set { _indexObjectId = string.IsNullOrEmpty(value) ? null : value.Trim(); }
        }

        private string _regionalObjectId = null;
        [DataMember(EmitDefaultValue = true)]
        public string RegionalObjectId
        {
            get { return _regionalObjectId; }
            // Follows the same rule as IndexObjectId: null or empty becomes null, and other values
            // are trimmed.
            set { _regionalObjectId = string.IsNullOrEmpty(value) ? null : value.Trim(); }
        }

        [DataMember(EmitDefaultValue = true)]
        public string SubmissionVdPath { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public string SubmissionVdLocalPath { get; set; }
        public long EctdSubmissionKey { get; set; }
        /// <summary>
        /// Not serialised. Both constructors start it as an empty dictionary through this
        /// initializer.
        /// </summary>
        public Dictionary<String, List<String>> XHrefsReferences { get; set; } = new Dictionary<String, List<String>>();

        public int NextLeaf { get; set; }

        public bool IsProcessed { get; set; }   
        
        [DataMember(EmitDefaultValue = true)]        
        public bool Inactive { get; set; }

        public Dictionary<string, ElnerenLeafReference> Leafs { get; set; } = new Dictionary<string, ElnerenLeafReference>();

        [DataMember(EmitDefaultValue = true)]
        public string DossierType { get; set; }

        public Dictionary<string, List<DescriptionTitle>> TreeNodeTitleIdList { get; set; }

        public Submission()
        {
            ContainModule = new List<Modules>();
            AllNodeContent = new NodeContentDictionary();
            IchMetadataGroups = new IchMetadataGroupList();
            TreeNodeTitleList = new List<string>();
            TreeNodeTitleIdList = new Dictionary<string, List<DescriptionTitle>>();
            IchMetaData = new ICHMetaData();
            CanAccess = true;
        }

        /// <summary>
        /// Lowercases the region name. Unlike the parameterless constructor, it does not create
        /// TreeNodeTitleIdList, which stays null.
        /// </summary>
        public Submission(string regionName)
        {
            RegionName = regionName.ToLower();
            ContainModule = new List<Modules>();
            AllNodeContent = new NodeContentDictionary();
            IchMetadataGroups = new IchMetadataGroupList();
            TreeNodeTitleList = new List<string>();
            IchMetaData = new ICHMetaData();
            CanAccess = true;
        }


        public virtual string IchBackboneFilePath
        {
            get { return "index.xml"; }
        }

        public virtual string RegionalBackboneFilePath
        {
            get
            {
                // RegionName must be set before either backbone path property is read, since both
                // call ToLower on it.
                var region = RegionName.ToLower();
                // For example, RegionName "EU" gives "eu-regional.xml" when the repository is
                // flagged non-hierarchical and "m1\eu\eu-regional.xml" otherwise. A null Dossier
                // or Repository makes the comparison false and picks the nested path.
                return Dossier?.Repository?.NonHierarchyStructure == true ? $"{region}-regional.xml" : $@"m1\{region}\{region}-regional.xml";
            }
        }

        public virtual string VdRegionalBackboneFilePath
        {
            get
            {
                var region = RegionName.ToLower();
                // Ignores the repository flag and always returns the nested m1 path.
                return $@"m1\{region}\{region}-regional.xml";
            }
        }

        [DataMember(EmitDefaultValue = true)]
        public virtual GroupedSubmissionType GroupedSubmissionType { get => GroupedSubmissionType.Normal; set { } }

        public SubmissionValidation ToValidationModel(string regionName = "", string dossierName = "")
        {
            // RegionName comes from the parameter, not the property, and defaults to empty.
            // SubmissionLocation is SubmissionPath, a backslash and IchBackboneFilePath, so
            // "C:\s\0001" gives "C:\s\0001\index.xml". SubmissionDtd is empty when
            // RegionInformation is null.
            return new SubmissionValidation()
            {
                SubmissionKey = SubmissionKey,
                DossierType = this.DossierType,
                DossierKey = this.DossierKey,
                DossierName = dossierName,
                SubmissionLocation = $"{this.SubmissionPath}\\{this.IchBackboneFilePath}",
                SubmissionDtd = this.RegionInformation != null ? this.RegionInformation.RegionVersion : string.Empty,
                SequenceNumber = this.SequenceNumber,
                RegionName = regionName,
                ModulePrivilege = ModulePrivilege,
                IchVersion = this.IchVersion
            };
        }

        /// <summary>
        /// Clones the Submission object
        /// </summary>
        public virtual Submission CloneObject()
        {
            // The as cast yields null if Util.CloneObject returns something other than a
            // Submission.
            return Util.CloneObject(this) as Submission;
        }

        [DataMember(EmitDefaultValue = true)]
        public Dictionary<string, long> LockSections { get; set; }
        /// <summary>
        /// Builds a new list on each call holding every group whose GroupName equals groupName, in
        /// stored order; the list is empty when none match.
        /// </summary>
        public List<IchMetadataGroup> GetMetadataGroup(IchMetaGroupName groupName)
        {
            var metadataGroups = new List<IchMetadataGroup>();
            foreach (var metadataGroup in IchMetadataGroups.Where(group => group.GroupName == groupName))
            {
                metadataGroups.Add(metadataGroup);
            }
            return metadataGroups;
        }
    }

    /// <summary>
    /// None of its properties carries DataMember, so data-contract serialisation writes none of
    /// them.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LifeCycleDetedMetaData
    {
        public string ModifiedSequence { get; set; }
        public string ModifiedLeafId { get; set; }
        public string MetadataName { get; set; }
    }
}
