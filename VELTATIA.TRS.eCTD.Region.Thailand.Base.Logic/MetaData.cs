/*
 * Region-specific metadata record that adds lazily resolved services on top of the shared metadata
 * class. The metadata-variable service and the attribute-name service are each created from an
 * injected factory on first read and cached in a private field. Either property stays null if its
 * factory was not injected. The constructors only forward to the shared base, with or without a
 * file name.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using System;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    public class MetaData : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.MetaData
    {
        private IMetadataVariable _metadataVariableService = null;
        private IAttributeNames _attributeNamesService = null;

        [Dependency]
        public Func<IMetadataVariable> GetMetadataVariableService { get; set; }

        /// <summary>
        /// Overridden so that the Unity Dependency attribute is applied to this property on this
        /// type as well.
        /// </summary>
        [Dependency]
        public override Lazy<IMetadataVariable> MetadataVariableObj { get; set; }
        protected IMetadataVariable MetadataVariableService
        {
            get
            {
                if (_metadataVariableService == null && GetMetadataVariableService != null)
                {
                    _metadataVariableService = GetMetadataVariableService();
                }
                return _metadataVariableService;
            }
        }


        [Dependency]
        public Func<IAttributeNames> GetAttributeNamesService { get; set; }

        protected IAttributeNames AttributeNameService
        {
            get
            {
                if (_attributeNamesService == null && GetAttributeNamesService != null)
                {
                    _attributeNamesService = GetAttributeNamesService();
                }
                return _attributeNamesService;
            }
        }


        public MetaData()
        {
        }

        public MetaData(INodeGroup nodeGroup, string key, string value, long order) : base(nodeGroup, key, value, order)
        {
        }

        public MetaData(INodeGroup nodeGroup, string key, string value, long order, string fileName) : base(nodeGroup, key, value, order, fileName)
        {
        }

    }
}
