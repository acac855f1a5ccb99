/*
 * Thailand server-side submission that finds its admin metadata group and submission date in the
 * regional node tree. Admin wraps the first child of the REGIONAL group whose template is in the
 * METADATA category and has an empty parent template node ID. GetSubmissionDate searches
 * depth-first from RegionalNodeGroup and stops at the first non-empty date.
 * CreateSubmissionAdditions is overridden to do nothing, so the inheriting submissions passed to
 * it add nothing.
 */
using System.ComponentModel.Design.Serialization;
using System.Xml.Serialization;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Xml;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    public class ServerSubmission : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ServerSubmission
    {
        public ServerSubmission()
        {
        }

        public ServerSubmission(VELTATIA.TRS.Common.Region.Core.Base.Interface.ICreateSubmissionInfo createSubmissionInfo) : base(createSubmissionInfo)
        {
        }

        public override IAdminNodeGroup Admin
        {
            get
            {
                INodeGroup envelopeNodeGroup = this.GetNodeGroup("REGIONAL");
                foreach (INodeGroup childNodeGroup in envelopeNodeGroup.NodeGroups)
                {
                    IEctdTemplate newTemplateNode = childNodeGroup.Template;
                    // Compares exactly with string.Empty, so a child whose ParentTemplateNodeID is
                    // null does not match. The envelope lookups elsewhere use IsNullOrEmpty
                    // instead.
                    if (newTemplateNode.Category == "METADATA" && newTemplateNode.ParentTemplateNodeID == string.Empty)
                        return CreateAdminNodeGroup(childNodeGroup);
                }

                return null;
            }
        }

        public override string GetSubmissionDate()
        {
            return FindSubmissionDate(RegionalNodeGroup);
        }

        /// <summary>
        /// Checks the node itself first and then recurses into each child in order. For example, if
        /// the root has no date, its first child has none, and that child's own child has
        /// "2020-01-02", the search returns that value and skips the remaining siblings.
        /// </summary>
        private string FindSubmissionDate(INodeGroup nodeGroup)
        {
            // The variable name is always derived from RegionalNodeGroup, not from the node being
            // searched, so the same name is looked up at every depth.
            string submissionDate = ((nodeGroup.Properties as MetaDataCollection).GetMetaDataValue(CreateFdrdMetadataVariable().GetSubmissionDateVariable(this.RegionalNodeGroup)));

            if (submissionDate.IsNullOrEmpty())
            {
                foreach (INodeGroup childNodeGroup in nodeGroup.NodeGroups)
                {
                    submissionDate = FindSubmissionDate(childNodeGroup);
                    if (!submissionDate.IsNullOrEmpty())
                    {
                        break;
                    }
                }
            }

            // Returns the empty or null value when nothing in the subtree has a date.
            return submissionDate;
        }

        public override void CreateSubmissionAdditions(ISubmission[] inheritingSubmissions)
        {

        }
    }
}
