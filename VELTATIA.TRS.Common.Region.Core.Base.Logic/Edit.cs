/*
 * Rewrites the sequence-number metadata of a submission's regional metadata node groups and
 * records each real change in the audit trail. The public EditMetadata selects the node groups,
 * formats the number, and hands each matching metadata item to the protected overload, which
 * persists and audits it. Services and repositories are resolved lazily through injected factory
 * delegates and cached on first use. Derived classes supply metadataVariable, whose SequenceNumber
 * is the key used to find the item in each group.
 */
using System;
using System.Linq;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public abstract class Edit : IEdit
    {
        private IServiceHelper _serviceHelper;

        protected virtual IMetadataVariable metadataVariable { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// The factory is called once, and the result is cached; the property stays null while no
        /// factory has been injected.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }

                return _serviceHelper;
            }
        }

        private IDBNodeGroupRepository _dbNodeGroupRepository;

        [Dependency]
        public Func<IDBNodeGroupRepository> GetDBNodeGroupRepository { get; set; }


        /// <summary>
        /// This uses the same lazy, cached resolution as ServiceHelper.
        /// </summary>
        public IDBNodeGroupRepository DBNodeGroupRepository
        {
            get
            {
                if (_dbNodeGroupRepository == null && GetDBNodeGroupRepository != null)
                {
                    _dbNodeGroupRepository = GetDBNodeGroupRepository();
                }

                return _dbNodeGroupRepository;
            }

        }

        /// <summary>
        /// Only groups two levels down are visited: children of top-level groups whose template
        /// category is REGIONAL, limited to METADATA templates with an empty parent template node
        /// ID. Groups that lack the sequence-number item are skipped.
        /// </summary>
        public virtual void EditMetadata(int newSeqNum, ISubmission submission)
        {
            var mds =
                from ngRoot in submission.RootNodeGroup.NodeGroups.Cast<INodeGroup>()
                where ngRoot.Template.Category == "REGIONAL"
                from ng in ngRoot.NodeGroups.Cast<INodeGroup>()
                where ng.Template.Category == "METADATA" && ng.Template.ParentTemplateNodeID == string.Empty
                select ng;
            // The number is zero-padded to four digits, so 7 becomes "0007", while 12345 stays
            // "12345".
            var s = newSeqNum.ToString("0000");
            foreach (var ng in mds)
            {
                IMetaData md = null;

                // Properties is cast to MetaDataCollection so the item can be looked up by the
                // derived class's sequence-number key.
                if (ng != null) md = (ng.Properties as MetaDataCollection).GetMetaData(metadataVariable.SequenceNumber);

                if (md != null)
                {
                    EditMetadata(md, s, submission.ID);
                }

            }
        }

        /// <summary>
        /// The old value is captured before the overwrite so the audit entry can carry the name,
        /// the old value and the new value.
        /// </summary>
        protected void EditMetadata(IMetaData mdSeqNumber, string newValue, long ID)
        {
            var oldVal = mdSeqNumber.Value;
            // An unchanged value causes no database write and no audit entry, so repeated calls
            // with the same number are no-ops.
            if (mdSeqNumber.Value != newValue)
            {
                mdSeqNumber.Value = newValue;
                // The item is persisted before the audit call, so an audit entry is written only
                // after UpdateDb returns without throwing.
                mdSeqNumber.UpdateDb();
                ServiceHelper.AuditTrailService.Audit(
                    new TrsHistory(ID, (int)HistoryActionType.NodeGroupModified, "AuditTrail.SubmissionMetadata.Modified.3", new string[] { mdSeqNumber.Name, oldVal, newValue }));
            }
        }
    }
}
