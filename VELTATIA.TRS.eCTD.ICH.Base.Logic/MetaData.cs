/*
 * Metadata entry for ICH submissions that escapes values for XML output and fills two lookup
 * tables after injection. Unity calls InitialMetadataMapping after construction. It fills the
 * customized folder-name list and the metadata-to-attribute map only while both are still empty,
 * so repeated calls do not add the entries twice. Escape trims the value if asked and turns commas
 * into hyphens for product, dosage form and dosage strength entries before XML-escaping.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using System;
using System.Security;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class MetaData : VELTATIA.TRS.Common.ICH.Base.Logic.MetaData
    {
        [Dependency]
        public override Lazy<IMetadataVariable> MetadataVariableObj{ get; set; }

        public MetaData()
        {
        }

        [InjectionMethod]
        public void InitialMetadataMapping()
        {
            // Both collections must be empty; if only one of them already holds entries, neither
            // is filled.
            if (Maps.Count == 0 && CustomizedMetadata.Count == 0)
            {
                InitialCustomizedMetadata();
                InitialMapsMetadata();
            }
        }

        public MetaData(INodeGroup nodeGroup, string key, string value, long order):base(nodeGroup,key,value,order)
        { }
        public MetaData(INodeGroup nodeGroup, string key, string value, long order, string fileName):base(nodeGroup,key,value,order,fileName)
        { }

        public override string Escape(string value, bool trim)
        {
            // Null or empty input returns an empty string before any trimming or escaping.
            if (value.IsNullOrEmpty(true)) return string.Empty;
            if (trim) value = value.Trim();
            
            // Remove comma for metadata of Product, Dosage form and Dosage strength.
            if (Name == MetadataVariableService.Product || Name == MetadataVariableService.DosageForm || Name == MetadataVariableService.DosageStrength)
                value = Regex.Replace(value, ",", "-");
            
            // SecurityElement.Escape replaces <, >, &, quote and apostrophe with XML entities. For
            // example, dosage strength "10 mg, 20 mg" becomes "10 mg- 20 mg" before escaping.
            return SecurityElement.Escape(value);
        }

        public override void InitialCustomizedMetadata()
        {
            // Registers the folder-name variables that are handled as customized metadata.
            CustomizedMetadata.Add(MetadataVariableService.SubstanceMetadataFolderName);
            CustomizedMetadata.Add(MetadataVariableService.ProductMetadataFolderName);
            CustomizedMetadata.Add(MetadataVariableService.NovelExcipientMetadataFolderName);
            CustomizedMetadata.Add(MetadataVariableService.IndicationMetadataFolderName);
            CustomizedMetadata.Add(MetadataVariableService.Appendix32AMetadataFolderName);
            CustomizedMetadata.Add(MetadataVariableService.ExcipientMetadataFolderName);
        }

        public override void InitialMapsMetadata()
        {
            // Pairs each metadata variable with the XML attribute name it maps to. This method
            // adds no entry for dosage strength.
            Maps.Add(MetadataVariableService.Substance, AttributeNameService.Substance);
            Maps.Add(MetadataVariableService.Manufacturer, AttributeNameService.Manufacturer);
            Maps.Add(MetadataVariableService.Product, AttributeNameService.ProductName);
            Maps.Add(MetadataVariableService.DosageForm, AttributeNameService.DosageForm);
            Maps.Add(MetadataVariableService.Excipient, AttributeNameService.Excipient);
            Maps.Add(MetadataVariableService.Indication, AttributeNameService.Indication);
            Maps.Add(MetadataVariableService.NovelExcipient, AttributeNameService.NovelExcipient);
        }
    }
}
