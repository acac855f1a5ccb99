using System;
using System.Xml;
using VELTATIA.TRS.DB.Interface.Tables;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Summary description for FdrdMetadataVariable.
	/// </summary>
	public interface IFdrdMetadataVariable
    {
        /// <summary>
        /// Every value is read-only through this interface.
        /// </summary>
        String Docbase { get; }
        String ProductCode { get; }
        String Market { get; }
        String HealthAuthority { get; }
        String ApplicationType { get; }
        String ApplicationNumber { get; }
        String ApplicationNumberCode { get; }
        String ApplicationDescription { get; }

        /// <summary>
        /// Region and version are passed as strings alongside each lookup.
        /// </summary>
        string GetFdrdSubmissionType(string subType, string region, string version);
        string GetSubmissionTypeVariable(string region, string version);
        /// <summary>
        /// Resolves from a regional node group instead of region and version strings.
        /// </summary>
        string GetSubmissionTypeVariable(INodeGroup regionalNodeGroup);
        string GetSubmissionDateVariable(INodeGroup regionalNodeGroup);
        XmlNodeList GetFdrdAdditionalMetadata(string region, string version);
        string GetFdrdMetadata(string metadataMapValue, string metadataValue, string region, string version);
	}
}
