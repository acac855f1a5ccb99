/*
 * Gives the regional index file path, relative and backslash-separated, at the root or under m1\jp
 * depending on repository layout.
 */
using VELTATIA.TRS.Viewer.Ectd.Entity;
using System.Runtime.Serialization;


namespace VELTATIA.TRS.Viewer.Ectd.Region.JP.Entity
{
    [DataContract(IsReference = true)]
    public class JpSubmission : Submission
    {
        public override string RegionalBackboneFilePath
        {
            get
            {
                // A null dossier, repository or flag counts as hierarchical, so only an explicit
                // true returns the root-level file.
                if (Dossier?.Repository?.NonHierarchyStructure == true)
                {
                    return "jp-regional-index.xml";
                }
                return "m1\\jp\\jp-regional-index.xml";
            }
        }

        public override string VdRegionalBackboneFilePath
        {
            get
            {
                // Ignores the layout flag and always gives the nested path.
                return "m1\\jp\\jp-regional-index.xml";
            }
        }
    }
}
