/*
 * Region-level node extension with no added behaviour; both constructors, including the one taking
 * a raw folder and submission, defer entirely to the eCTD core base.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public class NodeExtension : VELTATIA.TRS.eCTD.Core.Base.NodeExtension
    {
        public NodeExtension()
        {
        }

        public NodeExtension(IFolderObject rawFolder, ISubmissionBase submission) : base (rawFolder, submission)
        {
        }
    }
}
