using System.Collections.Generic;
using System.Collections;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using System;
using System.Data;
using System.Xml.XPath;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using Unity;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// Default IPropertyCollection based on Dictionary
    /// </summary>
    public class PropertyCollection : VELTATIA.TRS.eCTD.Core.Base.PropertyCollection, IPropertyCollection
    {
        [Dependency]
        public Lazy<IMetadataVariable> MetadataVariable { get; set; }
        [Dependency]
        public Func<IAppendix32A> Appendix32AService { get; set; }
        public PropertyCollection(MetaDataCollection properties) : base(properties) { }

        public PropertyCollection(IEnumerable<IProperty> properties) : base(properties) { }

        /// <summary>
        /// Drops the metadata keys that must not count for this section, according to which keys
        /// appear together.
        /// </summary>
        protected override IList<IProperty> Filter(IEnumerable<IProperty> metadatas)
        {
            // ToDictionary throws if the base filter returns two properties with the same key.
            Dictionary<string, IProperty> items = base.Filter(metadatas).ToDictionary(x => x.Key);
            // get the valid data: if it has product, Dosage form and Substance (for 3.2.S) / Product name and Dosage form (for 3.2.P.4)
            // if empty mark it as exclude it
            if (
                (items.ContainsKey(MetadataVariable.Value.Product) || items.ContainsKey(MetadataVariable.Value.DosageForm))
                && items.ContainsKey(MetadataVariable.Value.Substance)
               )
            {
                // With the older 3.2.A template, substance is removed when product or dosage form
                // is present. The new template keeps all three.
                if (!this.Appendix32AService().IsNew32ATemplate())
                    items.Remove(MetadataVariable.Value.Substance);
            }
            // get valid data of 3.2.A.2 and 3.2.A.3: it should has Excipient (for 3.2.A.3) item to be include, 
            // even the dosage represents Product name should be ignored.
            else if (items.ContainsKey(MetadataVariable.Value.Excipient) || items.ContainsKey(MetadataVariable.Value.ExcipientMetadataFolderName))
                items.Remove(MetadataVariable.Value.Product);

            return items.Values.ToList();
        }
    }
}
