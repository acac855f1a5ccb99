/*
 * Contract for a submission's region data: DTD and region versions, a read-only region name,
 * submission and unit types, related sequences, a description, and metadata as both a list
 * property and GetMetadatas.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public interface IRegion
    {
        string DTDVersion { get; set; }

        string RegionVersion { get; set; }

        string RegionName { get; }

        string SubmissionType { get; set; }

        List<string> RelatedSequence { get; set; }

        string Description { get; set; }

        string SubmissionUnitType { get; set; }

        List<Metadata> Metadatas { get; set; }

        List<Metadata> GetMetadatas();
    }
}
