/*
 * Creates Thailand node groups under a parent group and validates application IDs. Each creator
 * builds a group through the injected factory and gets its template through a new template lookup
 * object. It links the group to its parent and owner submission, inserts it into the database and
 * adds it to the parent's child collection. AddNewNodeGroup also attaches one metadata item and
 * records an audit entry.
 */
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.AuditTrail.Base;
using System;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    /// <summary>
    /// Represents the object is contained all logic component using for editing 
    /// </summary>
    public partial class CommonLogic : Core.Base.Logic.CommonLogic
    {
        /// <summary>
        /// Factory for the template lookup object; each node creator calls it once to get a fresh
        /// lookup.
        /// </summary>
        [Dependency]
        public Func<IEctdTemplate> CreateEctdTemplate { get; set; }
        [Dependency]
        public Func<INodeGroup> CreateNodeGroup { get; set; }
        
        /// <summary>
        /// Builds a metadata item from node group, name, value, order and metadata file name.
        /// </summary>
        [Dependency]
        public Func<INodeGroup, string, string, long, string, IMetaData> GetMetaDataWith5Params { get; set; }

        /// <summary>
        /// Adds one child group under nodeGroup with sort order 1, using the METADATA template for
        /// templateNodeId at the parent template's type and version. The ref parameter is not
        /// reassigned.
        /// </summary>
        public virtual INodeGroup AddEnvelopNodes(ref INodeGroup nodeGroup, string templateNodeId)
        {
            try
            {
                INodeGroup regionalGroup = CreateNodeGroup();
                regionalGroup.OwnerSubmission = nodeGroup.OwnerSubmission;
                regionalGroup.ParentGroup = nodeGroup;
                regionalGroup.ParentTemplateNodeID = templateNodeId;
                regionalGroup.SortOrder = 1;

                // If no METADATA template exists for this node id, null is returned before
                // anything is added. When a template is found, the group is inserted and
                // then added in memory.
                IEctdTemplate template1 = CreateEctdTemplate().GetEctdTemplate("METADATA", templateNodeId, nodeGroup.Template.Type, nodeGroup.Template.Version);

                if (template1 == null)
                {
                    return null;
                }

                regionalGroup.Template = template1;

                regionalGroup.InsertDb();
                ((NodeGroupCollection)nodeGroup.NodeGroups).Add(regionalGroup);

                return regionalGroup;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The template is assigned as the lookup returns it. The sort order comes from
        /// GetNewSortOrder for the variable name, and the metadata item and parent link are set up
        /// in memory before InsertDb.
        /// </summary>
        public virtual INodeGroup AddNewNodeGroup(INodeGroup nodeGroup, string templateNodeId, string metadataVariableName, string newValue, int order, string _metaDataFileName, long submissionId)
        {
            INodeGroup newNodeGroup = CreateNodeGroup();
            IEctdTemplate metaDataTemplate = CreateEctdTemplate().GetEctdTemplate("METADATA", templateNodeId, nodeGroup.Template.Type, nodeGroup.Template.Version);
            newNodeGroup.Template = metaDataTemplate;
            newNodeGroup.ParentGroup = nodeGroup;
            newNodeGroup.OwnerSubmission = nodeGroup.OwnerSubmission;
            newNodeGroup.ParentTemplateNodeID = templateNodeId;
            newNodeGroup.SortOrder = GetNewSortOrder(nodeGroup, metadataVariableName);
            IMetaData envMetaData = GetMetaDataWith5Params(newNodeGroup, metadataVariableName, newValue, order, _metaDataFileName);
            (newNodeGroup.Properties as MetaDataCollection).Add(envMetaData);
            (nodeGroup.NodeGroups as NodeGroupCollection).Add(newNodeGroup);
            newNodeGroup.InsertDb();
            // Audits creation under the given submission id, with the new value and variable name
            // as message arguments.
            GetServiceHelper().AuditTrailService.Audit(new TrsHistory(submissionId, 2, "AuditTrail.SubmissionMetadata.Created.2", new[] { newValue, metadataVariableName }));

            return newNodeGroup;
        }

        /// <summary>
        /// Validate the format of application id
        /// The format of Application ID must be: a-zA-Z0-9{7}
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        public virtual bool IsValidApplicationID(string appId)
        {
            // Check total characters
            if (appId.Length != 8 || !Char.IsLetter(appId, 0))
            {
                // Rejects any length other than 8 or a first character that is not a letter, e.g.
                // "12345678" fails.
                return false;
            }
            // Check the remaining characters is a digit.
            for (int i = 1; i < appId.Length; i++)
            {
                // Each remaining character must be a digit, so "A1234567" passes and "AB123456"
                // fails; Char.IsDigit accepts any Unicode decimal digit, not only ASCII.
                if (!Char.IsDigit(appId, i))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Template choice: "node-extension" uses the node-extension template, a REGIONAL parent
        /// gets a NODEGROUP template, and any other parent gets a METADATA template looked up
        /// against the parent's template.
        /// </summary>
        public override INodeGroup AddNewNode(INodeGroup parentNodeGroup, string templateNodeId, double? sortOrder = null)
        {
            var newNodeGroup = CreateNodeGroup();

            IEctdTemplate nodeTemplate = null;
            var createEctdTemplate = CreateEctdTemplate();
            if (templateNodeId.Equals("node-extension"))
            {
                nodeTemplate = createEctdTemplate.GetNodeExtensionTemplate();
            }
            else
            {
                if (parentNodeGroup.Template.Category.Equals("REGIONAL"))
                {
                    nodeTemplate = createEctdTemplate.GetEctdTemplate("NODEGROUP", templateNodeId, parentNodeGroup.Template);
                }
                else
                {
                    nodeTemplate = createEctdTemplate.GetEctdTemplate("METADATA", templateNodeId, parentNodeGroup.Template);
                }
            }

            newNodeGroup.Template = nodeTemplate;
            //Temporarily add new node group in parent node group
            newNodeGroup.ParentGroup = parentNodeGroup;
            newNodeGroup.OwnerSubmission = parentNodeGroup.OwnerSubmission;

            //Insert new row into database 
            newNodeGroup.DataModel.ParentTemplateNodeId = templateNodeId;
            // Fields are written on the data model directly; a missing sortOrder becomes 0, and
            // the parent key is the parent group's ID.
            newNodeGroup.DataModel.SortOrder = sortOrder ?? 0;
            newNodeGroup.DataModel.ParentKey = parentNodeGroup.ID;

            var childCollection = parentNodeGroup.NodeGroups as NodeGroupCollection;
            // When the parent's child collection is not a NodeGroupCollection, the in-memory add
            // is skipped, but the group is still inserted into the database.
            childCollection?.Add(newNodeGroup);

            newNodeGroup.InsertDb();

            return newNodeGroup;
        }
    }
}
