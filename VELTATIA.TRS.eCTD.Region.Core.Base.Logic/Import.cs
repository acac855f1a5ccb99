using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using Unity;
using VELTATIA.TRS.eCTD.Core.Base.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Import.ILeaf;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// Imports the regional (m1) backbone of a submission: its leaves go under the submission's
    /// regional node group. A region adds its own metadata by overriding SaveMetadata.
    /// </summary>
    public abstract class Import : BaseImport, Interface.IImport
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IList<ILeaf> _leafs;

        [Dependency]
        public Func<IRegional, ILeafElement, ILeaf> CreateImportLeaf { get; set; }

        [Dependency]
        public Func<ISubmissionBase, Common.Core.Interface.INodeGroup, IRegional> CreateRegional { get; set; }

        protected Import(IImportApplication application, IXmlSubmission xmlSubmission)
            : base(application, xmlSubmission)
        {
        }

        /// <summary>
        /// The regional backbone the import reads, as the import settings hold it.
        /// </summary>
        public virtual IRegionalXmlDocument RegionalXmlDocument => ImportSettings.RegionalXmlDocument;

        /// <summary>
        /// Built once from the regional backbone and cached. A leaf that cannot be converted, or an
        /// ELNEREN leaf, is left out; a cumulative submission keeps only its current leaves.
        /// </summary>
        public override IEnumerable<ILeaf> Leaves
        {
            get
            {
                if (_leafs != null)
                {
                    return _leafs;
                }

                _leafs = new List<ILeaf>();
                var regionalXml = RegionalXmlDocument;
                if (regionalXml == null)
                {
                    return _leafs;
                }

                var regional = CreateRegional(this, Handle.RegionalNodeGroup);
                foreach (var leaf in regionalXml.LeafElements)
                {
                    var isCurrent = false;
                    try
                    {
                        isCurrent = leaf.IsCurrent;
                    }
                    catch (Exception e)
                    {
                        Log.Error($"Regional leaf {leaf.Id} has no readable current state", e);
                        if (ImportSettings.IsCumulativeSubmission)
                        {
                            var message = ImportSettings.Logger.HandleMessageException("Leaves", e);
                            ImportSettings.Logger.ImportError(Handle, e, "Error.Import.Leaf.Failed.2", new object[] { leaf.Id, message });
                        }
                    }

                    var importLeaf = CreateImportLeaf(regional, leaf);
                    if (!importLeaf.CanConvertFromLeafElement || leaf.IsElneren)
                    {
                        continue;
                    }

                    if (!ImportSettings.IsCumulativeSubmission || isCurrent)
                    {
                        _leafs.Add(importLeaf);
                    }
                }
                return _leafs;
            }
        }
    }
}
