/*
 * Builds the list of document attributes sent with a submission to a document management system.
 * Values come from the submission's regional node group metadata, its ICH node group and the
 * application settings. GetFDAttributes assembles a fixed set of named attributes and then appends
 * configured extra ones from GetAdditionalAttributes, which reads an XML node list and finds each
 * value by searching the node group tree depth-first. Metadata names and value mappings come from
 * the object returned by the injected CreateServerFdrdMetadataVariable factory, which is invoked
 * again for each lookup. The result is also stored on the submission, and Dispose only drops the
 * two injected factories.
 */
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    public class FDAttributes : IDisposable
    {
        /// <summary>
        /// Used to find the ICH package that matches the submission's ICH version, so that
        /// indications can be listed.
        /// </summary>
        [Dependency]
        public Func<IAgentApplication> AgentApplication { get; set; }
        [Dependency]
        public Func<IFdrdMetadataVariable> CreateServerFdrdMetadataVariable { get; set; }

        private bool disposedValue = false;

        public DmsAttributeInfo[] GetFDAttributes(ISubmission submission)
        {
            // Returns null without touching the submission when the regional node group's
            // properties are not a MetaDataCollection. Otherwise it returns twelve fixed
            // attributes plus any additional ones and caches them on submission.FDAttributes.
            DmsAttributeInfo[] attributes = null;

            INodeGroup regionalNodegroup = submission.RegionalNodeGroup;
            var metaDataCollection = regionalNodegroup.Properties as Common.Core.Logic.MetaDataCollection;
            if (metaDataCollection == null) return attributes;

            string applNo = metaDataCollection.GetMetaDataValue(CreateServerFdrdMetadataVariable().ApplicationNumberCode);
            string applType = metaDataCollection.GetMetaDataValue(CreateServerFdrdMetadataVariable().ApplicationType);

            var indications = new ArrayList();
            // Indication is the only multi-valued attribute. The list returned by the package is
            // converted to a string array below, so its items must be strings.
            var srICHPackage = AgentApplication().FindIchMefPackage(submission.IchVersion) as IServerMefPackage;
            indications = srICHPackage.Indication.GetListIndications(submission.IchNodeGroup);
            string market = metaDataCollection.GetMetaDataValue(CreateServerFdrdMetadataVariable().Market);
            string product = metaDataCollection.GetMetaDataValue(CreateServerFdrdMetadataVariable().ProductCode);
            string region = submission.Region;
            string sequence = submission.Name;
            // The submission type is mapped by region and regional template version rather than
            // passed through unchanged.
            string subType = CreateServerFdrdMetadataVariable().GetFdrdSubmissionType(submission.GetSubmissionType(), region, submission.RegionalNodeGroup.Template.Version); 
            string appDescription = metaDataCollection.GetMetaDataValue(CreateServerFdrdMetadataVariable().ApplicationDescription);

            // When this setting is missing or empty, 'Draft' is used.
            var docStatus = ConfigurationManager.AppSettings["FDRD.Archive.DocumentStatus"];
            if (StringHelper.IsNullOrEmpty(docStatus))
            {
                docStatus = "Draft";
            }

            string ichVersion = submission.IchNodeGroup.Template.Version;
            string regionVersion = regionalNodegroup.Template.Version;

            var fdAttrLst = new List<DmsAttributeInfo>
            {
                new DmsAttributeInfo("application_number", new string[] { applNo }),
                new DmsAttributeInfo("application_type", new string[] { applType }),
                new DmsAttributeInfo("indication", (string[])indications.ToArray(typeof(string))),
                new DmsAttributeInfo("market", new string[] { market }),
                new DmsAttributeInfo("product", new string[] { product }),
                new DmsAttributeInfo("region", new string[] { region }),
                new DmsAttributeInfo("submission_id", new string[] { sequence }),
                new DmsAttributeInfo("submission_type", new string[] { subType }),
                new DmsAttributeInfo("application_description", new string[] { appDescription }),
                new DmsAttributeInfo("document_status", new string[] { docStatus }),
                new DmsAttributeInfo("ich_version", new string[] { ichVersion }),
                new DmsAttributeInfo("region_version", new string[] { regionVersion })
            };

            // Uses the regional node group's own template version, the same one used for the
            // submission type mapping.
            var additional = GetAdditionalAttributes(regionalNodegroup, region, submission.RegionalNodeGroup.Template.Version);
            if (additional.Count > 0)
                fdAttrLst.AddRange(additional);

            attributes = fdAttrLst.ToArray();

            submission.FDAttributes = attributes;

            return attributes;
        }

        /// <summary>
        /// Each XML node yields one attribute. Its name attribute gives the metadata to find,
        /// fd-field gives the attribute name, and value-map, when present, names a mapping that
        /// translates the found value for this region and version. Returns an empty list when there
        /// is no configuration.
        /// </summary>
        private List<DmsAttributeInfo> GetAdditionalAttributes(INodeGroup nodeGroup, string region, string version)
        {
            var ret = new List<DmsAttributeInfo>();

            var fdrdNode = CreateServerFdrdMetadataVariable().GetFdrdAdditionalMetadata(region, version);

            if (fdrdNode == null) return ret;

            foreach (System.Xml.XmlNode node in fdrdNode)
            {
                string ctName = node.Attributes["name"]?.Value;
                string valueMap = node.Attributes["value-map"]?.Value;
                string fdAttr = node.Attributes["fd-field"]?.Value;

                string valueOrg = GetMetaDataValue(nodeGroup, ctName);

                string element = valueOrg;
                if (!string.IsNullOrEmpty(valueMap))
                {
                    element = CreateServerFdrdMetadataVariable().GetFdrdMetadata(valueMap, valueOrg, region, version);
                }

                // A missing or unmapped value becomes an empty string, so every configured
                // attribute is still sent.
                ret.Add(new DmsAttributeInfo(fdAttr, new string[] { element ?? string.Empty }));
            }

            return ret;
        }

        private string GetMetaDataValue(INodeGroup nodeGroup, string metadata)
        {
            return FindMetaData(nodeGroup, metadata);
        }

        /// <summary>
        /// Searches depth-first: the node's own value wins, otherwise children are tried in order
        /// and the first non-empty result ends the search. Example: if the root and its first child
        /// are empty but that child's own child holds 'X', 'X' is returned before the second child
        /// is looked at. Returns null or empty when nothing is found.
        /// </summary>
        private string FindMetaData(INodeGroup nodeGroup, string metadata)
        {
            var md = nodeGroup.Properties as Common.Core.Logic.MetaDataCollection;
            string mdVal = md.GetMetaDataValue(metadata);

            if (StringHelper.IsNullOrEmpty(mdVal))
            {
                foreach (Common.Core.Logic.NodeGroup n1 in nodeGroup.NodeGroups)
                {
                    mdVal = FindMetaData(n1, metadata);
                    if (!StringHelper.IsNullOrEmpty(mdVal))
                    {
                        break;
                    }
                }
            }

            return mdVal;
        }

        /// <summary>
        /// Clean-up runs only once. Clearing the factories means any later attribute build that
        /// reaches them fails.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    AgentApplication = null;
                    CreateServerFdrdMetadataVariable = null;
                }

                disposedValue = true;
            }
        }

        public virtual void Dispose()
        {
            Dispose(true);
        }
    }
}
