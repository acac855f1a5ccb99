using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;
using IAttributeNames = VELTATIA.TRS.Common.Core.Interface.IAttributeNames;


namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    /// <summary>
    /// Representation of metadata data
    /// </summary>
    public class MetaData : Core.Logic.MetaData
    {
        /// <summary>
        /// Get or Set Variable Management
        /// </summary>
        protected virtual IMetadataVariable MetadataVariableService { get; set; }

        /// <summary>
        /// Holds the service for processing the atributes dictionary
        /// </summary>
        [Dependency]
        public Func<IAttributeNames> GetAttributeNamesService { get; set; }

        /// <summary>
        /// Gets the attribute dictionary service.
        /// </summary>
        /// <value>The attribute names service.</value>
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

        private IAttributeNames _attributeNamesService;  

        /// <summary>
        /// Representation of a metadata
        /// </summary>
        [InjectionConstructor]
        public MetaData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaData"/> class.
        /// </summary>
        /// <param name="nodeGroup">Node group to which this metadata attaches</param>
        /// <param name="key">metadata key</param>
        /// <param name="value">metadata value</param>
        public MetaData(INodeGroup nodeGroup, string key, string value, long order)
            : base(nodeGroup, key, value, order)
        {            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaData"/> class.
        /// </summary>
        /// <param name="nodeGroup">Node group to which this metadata attaches</param>
        /// <param name="key">metadata key</param>
        /// <param name="value">metadata value</param>
        public MetaData(INodeGroup nodeGroup, string key, string value, long order, string fileName)
            : base(nodeGroup, key, value, order, fileName)
        {
            
        }

        #region Overrides of MetaData

        /// <summary>
        /// Extracts the metdata data from title.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="metadataConst">The metadata const.</param>
        public override string ExtractMetdataDataFromTitle(string title, string metadataConst)
        {
            // Blank title or key gives an empty string rather than null.
            if (StringHelper.IsNullOrEmpty(title, true) || StringHelper.IsNullOrEmpty(metadataConst, true))
            {
                return string.Empty;
            }
            // The search ignores case but keeps the original casing of the value. Example: title
            // "Product: Tablet Manufacturer: Acme" with key "Product" is first cut to start at
            // "Product:".
            var startIndex = title.ToLower().IndexOf(metadataConst.ToLower(), StringComparison.Ordinal);
            if (startIndex >= 0)
            {
                title = title.Substring(startIndex);
            }
            else
            {
                return string.Empty;
            }

            // A later known key marks the end of the requested value. With the example above,
            // "Manufacturer" is found at index 16. That is greater than the key length of 7, so
            // the title is cut to "Product: Tablet ".
            var metadataKey = new[] { MetadataVariableService.Substance, MetadataVariableService.Product, MetadataVariableService.DosageForm, MetadataVariableService.Manufacturer };
            foreach (var s in metadataKey)
            {
                // The requested key itself is skipped so it cannot truncate its own value.
                if (StringHelper.Equals(s, metadataConst, true, true, true))
                {
                    continue;
                }
                var subIndex = title.ToLower().IndexOf(s.ToLower(), StringComparison.Ordinal);
                // An index at or before the key length is ignored, so a key found inside the
                // requested key does not empty the value.
                if (subIndex > metadataConst.Length)
                {
                    title = title.Substring(0, subIndex);
                }
            }

            // The value is the text between the first and second colon, trimmed. A colon inside
            // the value cuts it short, and a missing colon gives an empty string.
            var parts = title.Split(':');
            if (parts.Length < 2)
            {
                return string.Empty;
            }
            return parts[1].Trim();
        }
       
        #endregion
    }
}
