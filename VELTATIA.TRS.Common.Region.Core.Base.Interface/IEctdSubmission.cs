/*
 * Declares a submission within an application, identified by a sequence number, region, version
 * and ICH version, with a root node group. It gives access to its application, regional template,
 * metadata, mapped publications, template info per category and node groups, and it is stored
 * through its EctdSubmission data model.
 */
using VELTATIA.TRS.Common.Data.Interface;
using System.Collections.Specialized;
using System.Collections;
using System.Data;
using System;
using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IEctdSubmission : IIdObject
    {
        long ApplicationKey { get; set; }
        /// <summary>
        /// Nullable, so a submission can exist with no sequence number, and code that reads it must
        /// check for that.
        /// </summary>
        long? SequenceNumber { get; set; }
        INodeGroup RootNodeGroup { get; set; }
        string Region { get; }
        string Version { get; }
        string ICHVersion { get; }
        Common.Data.Domain.EctdSubmission DataModel { get; set; }
        IISMEctdApplication GetApplication();
        IISMEctdTemplate GetRegionTemplate();
        CollectionBase GetEctdMetadata(string metadataName);
        CollectionBase GetMappedPublications();
        CollectionBase GetSubPubMappings();
        /// <summary>
        /// Two overloads exist; the longer one also returns a name, and each implementation must
        /// assign every out parameter before it returns.
        /// </summary>
        void GetTemplateInfo(string category, out string type, out string version);
        void GetTemplateInfo(string category, out string type, out string version, out string name);
        INodeGroup GetNodeGroup(string category);
        /// <summary>
        /// Takes the names, the metadata values and an application, and returns a CollectionBase
        /// whose element type the signature leaves open.
        /// </summary>
        CollectionBase GetExplorerNotDefined(StringCollection names, CollectionBase metadataValues, IISMEctdApplication app);
        void InsertDb();
        void DeleteDb();
        void UpdateDb();
        VELTATIA.TRS.Common.Data.Domain.EctdSubmission Data2Object(System.Data.DataRow row);
    }
}
