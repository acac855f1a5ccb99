/*
 * Copies a fixed set of source leaf properties onto the compiled XML leaf element as attributes.
 * Each property key maps to an attribute name whose first letter is lowercased. Only properties
 * with a non-empty value are written, so absent ones leave the element untouched.
 */
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.eCTD.Core.Base.Compile;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic.Compile
{
    public class CompileService : Core.Base.Compile.CompileService
    {
        public override void SetCustomizedLeafProperties(ILeaf srcLeaf, ILeafElement xmlLeafElement)
        {
            var srcProperty = srcLeaf?.Handle?.Property;
            // With no property bag or no target element there is nothing to copy, so the method
            // returns without writing.
            if (srcProperty == null || xmlLeafElement == null) return;

            var keyValueMappings = new Dictionary<string, string>
            {
                { "FileInd", "RegistrationFileIndicator"},
                { "DocId", "DocId"},
                { "DocName", "DocName"},
                { "RegDocCode", "DrugRegistrationDocCode"},
                { "RegDocName", "DrugRegistrationDocName"},
                { "RegFileCode", "DrugRegistrationFileCode"},
                { "RegFileName", "DrugRegistrationFileName"},
                { "CreationDate", "DocCreationDate"},
                { "ValidityDate", "DocValidityDate"},
                { "BusEntityName", "BusinessEntityName"},
                { "AttEnumText", "DrugAttributeEnumText"},
                { "AnyDetails", "AnyDetails"}
            };

            //During compilation, some attributes don't respect the settings of attribute type from settings.xml. They are started with uppercase, we should make them start with lowercase.
            foreach (var mapping in keyValueMappings)
            {
                var valueStr = srcProperty.GetValue(mapping.Key, string.Empty)?.ToString();
                if (!string.IsNullOrEmpty(valueStr))
                {
                    var excludePdfBin = srcLeaf?.Settings?.Job?.Options?.ExcludePdfBinaries ?? false;
                    // When the job excludes PDF binaries, docName carries the leaf's href in place
                    // of the stored document name.
                    if(string.Equals(mapping.Key, "DocName") && excludePdfBin)
                    {
                        valueStr = srcLeaf.HRef;
                    }
                    // Example: "DrugRegistrationDocCode" becomes "drugRegistrationDocCode".
                    // Mapping values must be non-empty, or indexing the first character throws.
                    var attrName = char.ToLowerInvariant(mapping.Value[0]) + mapping.Value.Substring(1);
                    xmlLeafElement.XmlElement?.Handle?.SetAttribute(attrName, valueStr);
                }
            }
        }
    }

}
