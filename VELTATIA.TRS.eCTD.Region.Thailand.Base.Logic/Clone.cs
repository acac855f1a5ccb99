/*
 * Helpers that the Thailand clone logic uses to inspect and write submission metadata on node
 * groups and to look up sequence numbers in the destination application. The existence checks read
 * a node group's MetaDataCollection. SaveMetadata either updates the item it is given or inserts a
 * new one, and records an audit trail entry on each write. Metadata items come from factories
 * injected by Unity. Dispose clears the blank-metadata factory before base disposal.
 */
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using log4net;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Cryptography;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.WCF.DB.Objects;
using System.Data;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using Unity;
using INodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    /// <summary>
    /// Represents the object is contained all logic component for Submission clone function
    /// </summary>
    public abstract class Clone : Core.Base.Logic.Clone
    {
        #region Constants
        private static readonly ILog Log = LogManager.GetLogger(typeof(Clone));
        #endregion
        
        /// <summary>
        /// Factory for blank metadata items, used only by CreateNewMetaData.
        /// </summary>
        [Dependency]
        public Func<IMetaData> MetaDataObject { get; set; }
        
        /// <summary>
        /// Factory that builds a metadata item from node group, name, value and order; SaveMetadata
        /// uses it when inserting.
        /// </summary>
        [Dependency]
        public Func<INodeGroup, string, string, long, IMetaData> GetMetaDataWith4Params { get; set; }
        
        /// <summary>
        /// Builds a metadata item attached to the given node group in memory only; nothing is
        /// written to the database here.
        /// </summary>
        private IMetaData CreateNewMetaData(INodeGroup ng, string dataName, string newValue, long order)
        {
            IMetaData md = MetaDataObject();
            md.NodeGroup = ng;
            md.Name = dataName;
            md.Value = newValue;
            md.Order = order;
            return md;
        }

        /// <summary>
        /// True only when the named item exists with a non-empty value. An existing item with an
        /// empty value is still returned through md, so a caller can update it instead of
        /// inserting. A null group or empty property collection gives false and a null md.
        /// </summary>
        public bool IsMetaDataExist(INodeGroup nodeGroup, string mdName, out IMetaData md)
        {
            bool isExist = false;
            md = null;
            if (nodeGroup == null || nodeGroup.Properties.Count == 0) return false;
            MetaDataCollection regMds = nodeGroup.Properties as MetaDataCollection;
            if (regMds != null)
            {
                md = regMds.GetMetaData(mdName);
                if (md != null && !string.IsNullOrEmpty(md.Value))
                {
                    isExist = true;
                }
            }

            return isExist;
        }

        public bool IsMetaDataExist(INodeGroup nodeGroup, string mdName, string mdValue)
        {
            bool isExist = false;
            if (nodeGroup == null || nodeGroup.Properties.Count == 0) return false;
            MetaDataCollection regMds = nodeGroup.Properties as MetaDataCollection;
            if (regMds != null)
            {
                // Name and value are both compared case-insensitively with the invariant culture,
                // so "Seq"/"abc" matches "SEQ"/"ABC".
                isExist = regMds.Cast<IMetaData>().Where(
                    x => x.Name.Equals(mdName, StringComparison.InvariantCultureIgnoreCase) &&
                    x.Value.Equals(mdValue, StringComparison.InvariantCultureIgnoreCase)).Any();
            }

            return isExist;
        }

        /// <summary>
        /// With an item given, the database is written only when the value differs. With no item
        /// and a non-empty name, a new item is created, inserted, audited and then added to the
        /// group's collection. With no item and an empty name, nothing happens.
        /// </summary>
        public void SaveMetadata(IMetaData md, INodeGroup nodeGroup, ISubmission sub, string mdName, string mdValue, long order)
        {
            if (md != null)
            {
                string oldValue = md.Value;
                // Update value if it does not match with new value.
                if (md.Value != mdValue)
                {
                    md.Value = mdValue;

                    // The database update and audit run on a background task that is waited on, so
                    // this method returns after they finish and any failure reaches the caller.
                    Task.Run(() =>
                    {
                        md.UpdateDb();
                        
                        // The audit entry carries the name, the old value and the new value.
                        ServiceHelper.AuditTrailService.Audit(new TrsHistory(sub.ID, 2, "AuditTrail.SubmissionMetadata.Modified.3", new[]{mdName, oldValue, mdValue}));
                    }).GetAwaiter().GetResult();
                }
            }
            else
            {
                if (mdName != string.Empty)
                {
                    md = GetMetaDataWith4Params(nodeGroup, mdName, mdValue, order);
                    md.InsertDb();
                    // Audit trail
                    ServiceHelper.AuditTrailService.Audit(new TrsHistory(sub.ID, 2, "AuditTrail.SubmissionMetadata.Created.2", new[]{mdValue, mdName}));

                    (nodeGroup.Properties as MetaDataCollection).Add(md);
                }
            }
        }

        /// <summary>
        /// Compares seq with each destination submission's sequence number formatted to four
        /// digits, so seq must be zero-padded, e.g. sequence 7 matches only "0007".
        /// </summary>
        public bool IsExistRelatedSequence(string seq, VELTATIA.TRS.eCTD.Core.Interface.Clone.ISubmission destSubmission)
        {
            ISubmissionBase[] subs = destSubmission.Application.Submissions;
            foreach (var sub in subs)
            {
                if (sub.Handle.SequenceNumber.ToString("0000") == seq)
                {
                    return true;
                }
            }

            return false;
        }


        public override void Dispose()
        {
            MetaDataObject = null;
            base.Dispose();
        }
    }
}
