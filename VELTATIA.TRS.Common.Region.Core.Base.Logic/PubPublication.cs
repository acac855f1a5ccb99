using System;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using Unity;
using PubPublicationLib = VELTATIA.TRS.Common.Core.Logic.PubPublication;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    /// Adds product and product-group lookups to the shared publication type; ID and
    /// DBPublicationRepository come from the base class.
    /// </summary>
    public class PubPublication : PubPublicationLib
    {
        #region Services to be injected
        /// <summary>
        /// Holds the service resolved through GetSubPubMappingService; GetSubPubMappings uses
        /// GetSubPubMapping directly instead.
        /// </summary>
        private ISubPubMapping _subPubMappingService;
        private PubExplorer _subPubExplorerService;
        #endregion

        #region IWCFObject Properties
        /// <summary> Instantiates a sub pub mapping </summary>
        [Dependency]
        public Func<ISubPubMapping> GetSubPubMapping { get; set; }

        /// <summary> Creates a new instance of sub pub mapping </summary>
        [Dependency]
        public Func<ISubPubMapping> GetSubPubMappingService { get; set; }
        /// <summary> Instantiates and returns Sub pUb Mapping Service. </summary>
        protected ISubPubMapping SubPubMappingService
        {
            get
            {
                if (_subPubMappingService == null && GetSubPubMappingService != null)
                {
                    _subPubMappingService = GetSubPubMappingService();
                }
                return _subPubMappingService;
            }
        }
        /// <summary> Returns the new Pub Explorer </summary>
        [Dependency]
        public Func<PubExplorer> GetPubExplorerService { get; set; }
        /// <summary> Instantiates and returns Pub Explorer Service. </summary>
        protected PubExplorer PubExplorerService
        {
            get
            {
                // Resolved once and reused. It is only needed for its CreatePubExplorer factory.
                if (_subPubExplorerService == null && GetPubExplorerService != null)
                {
                    _subPubExplorerService = GetPubExplorerService();
                }
                return _subPubExplorerService;
            }
        }
        #endregion
        #region IPubPublication specific functions
        /// <summary> Creates and returns the product group </summary>
        public PubExplorer GetProductGroup()
        {
            // Returns null when the database has no product group for this publication, so callers
            // must check for null.
            var data = DBPublicationRepository.GetProductGroup(ID);
            if (data == null) return null;
            IPubExplorer pubExplorer = PubExplorerService.CreatePubExplorer();
            pubExplorer.DataModel = data;
            // Evaluates to null if the factory produces an IPubExplorer that is not a PubExplorer.
            return pubExplorer as PubExplorer;
        }

        public PubExplorer GetProduct()
        {
            var data = DBPublicationRepository.GetProduct(ID);
            if (data == null) return null;
            var pubExplorer = PubExplorerService.CreatePubExplorer();
            pubExplorer.DataModel = data;
            return pubExplorer as PubExplorer;
        }
        /// <summary> get collection of data model of Subpub mapping of this Publication </summary>
        public SubPubMappingCollection GetSubPubMappings()
        {
            // A fresh mapping object is created for each row, so no two entries share a DataModel.
            var data = DBPublicationRepository.GetSubPubMappings(ID);
            var list = new SubPubMappingCollection();
            foreach (var velvovoSubpubmapping in data)
            {
                ISubPubMapping subPubMapping = GetSubPubMapping();
                subPubMapping.DataModel = velvovoSubpubmapping;
                list.Add(subPubMapping);
            }
            return list;
        }
        #endregion
    }
}
